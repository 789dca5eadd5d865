using System.Collections.Generic;
using Core.Events;
using Core.Utils;
using Evrario;
using Evrario.Market;
using EvrarioObjects;
using UnityEngine;

namespace Core.XP
{
    /// <summary>
    /// Experience and level, kept in BucketXP. Levels start at 1; level N needs levels[N - 1] XP
    /// from the game settings, and the last level is the cap. Given XP is added to the stored XP;
    /// the level goes up when CheckLevelUp sees the level's need reached (the XP bar calls it as it
    /// fills), keeping the XP above the need for the next level.
    /// </summary>
    public class XPManager : MonoSingleton<XPManager>
    {
        public const int FIRST_LEVEL = 1;

        public int GetLevel()
        {
            return SaveDataManager.GetInt(BucketXP.LEVEL, FIRST_LEVEL);
        }

        public int GetXP()
        {
            return SaveDataManager.GetInt(BucketXP.EXPERIENCE, 0);
        }

        public int GetNextLevelXPForLevel()
        {
            int[] levels = GetLevels();
            int index = Mathf.Clamp(GetLevel() - FIRST_LEVEL, 0, levels.Length - 1);
            return levels[index];
        }

        public bool HasUserHitLevelCap()
        {
            return GetLevel() - FIRST_LEVEL >= GetLevels().Length - 1;
        }

        public void SetXPToLevelCap()
        {
            SaveDataManager.SetInt(BucketXP.EXPERIENCE, GetNextLevelXPForLevel());
        }

        public void GiveXP(int xp)
        {
            if (HasUserHitLevelCap())
            {
                SetXPToLevelCap();
            }
            else
            {
                SaveDataManager.SetInt(BucketXP.EXPERIENCE, GetXP() + xp);
            }

            XPSystemEvents.SendXPUpdatedEvent(GetXP());
        }

        // True when giving this XP reaches the current level's need. The bar glows while it does.
        public bool WillLevelUp(int xp)
        {
            bool willLevelUp = !HasUserHitLevelCap() && GetXP() + xp >= GetNextLevelXPForLevel();
            XPSystemEvents.SendDoubleXPLevelUpEvent(willLevelUp);
            return willLevelUp;
        }

        // Levels up when xp reaches the current level's need; the stored XP beyond it carries over.
        public bool CheckLevelUp(int xp)
        {
            int need = GetNextLevelXPForLevel();
            if (HasUserHitLevelCap() || xp < need)
            {
                return false;
            }

            SaveDataManager.SetInt(BucketXP.EXPERIENCE, Mathf.Max(GetXP() - need, 0));
            SaveDataManager.SetInt(BucketXP.LEVEL, GetLevel() + 1);
            XPSystemEvents.SendLevelUpEvent();
            return true;
        }

        public void LeftOverXP(int xp)
        {
            SaveDataManager.SetInt(BucketXP.EXPERIENCE, xp);
        }

        // A level's need reached while the XP bar was not there to see it.
        public void CheckLevelUpSinceReturning()
        {
            CheckLevelUp(GetXP());
        }

        public InventoryItem CalculateItemToUnlock(string oldClientID = "", bool reroll = false)
        {
            List<InventoryItem> items = GetItemsLeftToUnlock();

            if (reroll)
            {
                items.RemoveAll(item => item.clientID == oldClientID);
            }

            if (items.Count == 0)
            {
                return null;
            }

            return items[Random.Range(0, items.Count)];
        }

        public int NumberOfItemsLeftToUnlock()
        {
            return GetItemsLeftToUnlock().Count;
        }

        // The catalogue items with an accessor that the player does not own; a default item is owned.
        private List<InventoryItem> GetItemsLeftToUnlock()
        {
            List<InventoryItem> items = new List<InventoryItem>();
            List<InventoryItem> allItems = MonoSingleton<InventoryItemManager>.Instance.GetInventoryItems();

            if (allItems != null)
            {
                foreach (InventoryItem item in allItems)
                {
                    InventoryItemAccessor accessor = MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(item);
                    if (accessor != null && !accessor.isDefault
                        && MonoSingleton<InventoryItemManager>.Instance.GetPlayerInventoryQuantityOfInventoryItem(item) <= 0)
                    {
                        items.Add(item);
                    }
                }
            }

            return items;
        }

        private int[] GetLevels()
        {
            return MonoSingleton<GameSettingsManager>.Instance.GetGameSettings().xpSystemSettings.levels;
        }
    }
}
