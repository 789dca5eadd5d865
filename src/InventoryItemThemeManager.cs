/*
 * Accessors come from the serialized list or from RegisterAccessor, and every lookup is a linear
 * scan of that list. The equipped choice is stored through SaveDataManager under EQUIPPED_ITEM,
 * with the category as the key and the accessor's clientID as the value. EquipItem writes that
 * entry, and GetCurrentlyEquippeditemFromCatagory reads it back.
 */
using System.Collections.Generic;
using Core.Utils;
using EvrarioObjects;
using UnityEngine;

/// <summary>
/// The inventory accessors (one asset per catalogue item) and the item equipped in each category,
/// kept on the device. A category's default item counts as equipped until another is.
/// </summary>
public class InventoryItemThemeManager : MonoSingleton<InventoryItemThemeManager>
{
    public const string EQUIPPED_ITEM = "equipped_item";

    [SerializeField]
    private List<InventoryItemAccessor> m_accessors = new List<InventoryItemAccessor>();

    public void RegisterAccessor(InventoryItemAccessor accessor)
    {
        m_accessors.Add(accessor);
    }

    /// <summary>
    /// Returns the first accessor in the category whose clientID matches the stored one. If none
    /// matches, it returns the last default accessor seen in that category. If there is no default
    /// either, it returns null.
    /// </summary>
    public InventoryItemAccessor GetCurrentlyEquippeditemFromCatagory(string category)
    {
        string clientID = SaveDataManager.GetString(EQUIPPED_ITEM, category);
        InventoryItemAccessor defaultItem = null;

        foreach (InventoryItemAccessor accessor in m_accessors)
        {
            if (accessor.category == category)
            {
                if (accessor.clientID == clientID)
                {
                    return accessor;
                }

                if (accessor.isDefault)
                {
                    defaultItem = accessor;
                }
            }
        }

        return defaultItem;
    }

    /// <summary>
    /// Matches on clientID alone, across all categories, and returns null when nothing matches.
    /// </summary>
    public InventoryItemAccessor GetItemInformation(InventoryItem item)
    {
        foreach (InventoryItemAccessor accessor in m_accessors)
        {
            if (accessor.clientID == item.clientID)
            {
                return accessor;
            }
        }

        return null;
    }

    public void EquipItem(InventoryItem item)
    {
        InventoryItemAccessor accessor = GetItemInformation(item);
        // One entry per category, so equipping an item replaces the previous choice in that
        // category. Only player models raise the selected-item event.
        SaveDataManager.SetString(EQUIPPED_ITEM, accessor.category, accessor.clientID);

        PlayerModelAccessor playerModel = accessor as PlayerModelAccessor;
        if (playerModel != null)
        {
            GameEvents.SendSelectedItemEvent(playerModel, false);
        }
    }
}
