/*
 * The game's start. Creates the singletons that are registered under their base type, then sets
 * going what nothing else starts: save data (the cloud load once the player exists), the player,
 * game settings, products, bank, inventory, pending mutations, ads, cross promotion (after the
 * settings), audio, analytics with its local storage, use stats and the quest system.
 */
using Evrario.Utils;
using EvrarioObjects;
using PlankServerObjects;
using UnityEngine;

public class GameStart : MonoBehaviour
{
    private void Awake()
    {
        new GameObject("SaveDataManager").AddComponent<EvrarioSaveDataManager>();
        new GameObject("GameSettingsManager").AddComponent<PlankGameSettingsManager>();
        new GameObject("PlayerHandler").AddComponent<PlankPlayerHandler>();

        EvrarioEvents.NewPlayer += HandleNewPlayer;
        EvrarioEvents.GameSettingsUpdated += HandleGameSettingsUpdated;

        if (PlankPlayerHandler.Instance.HasAuthPlayer())
        {
            EvrarioSaveDataManager.Instance.LoadFromServer();
        }

        Core.Audio.AudioManager.Instantiate();

        AnalyticLocalStorage analyticLocalStorage = new AnalyticLocalStorage();
        analyticLocalStorage.Init();
        Core.Analytics.Dispatcher.SetLocalStorage(analyticLocalStorage);

        PlankGameSettingsManager.Instance.GetGameSettings();
        new GameObject("ProductManager").AddComponent<Evrario.Market.ProductManager>();
        new GameObject("BankManager").AddComponent<Evrario.Market.BankManager>();
        new GameObject("InventoryItemManager").AddComponent<Evrario.Market.InventoryItemManager>();
        new GameObject("MutationHistoryManager").AddComponent<Evrario.MutationHistoryManager>();
        new GameObject("AdsManager").AddComponent<Core.Ads.AdsManager>();
        new GameObject("UseStatsManager").AddComponent<Core.UseStatsManager>();

        Quests.QuestSystem.Instance.Initialize();
    }

    private void OnDestroy()
    {
        EvrarioEvents.NewPlayer -= HandleNewPlayer;
        EvrarioEvents.GameSettingsUpdated -= HandleGameSettingsUpdated;
    }

    private void HandleNewPlayer(Player player)
    {
        EvrarioSaveDataManager.Instance.LoadFromServer();
    }

    private void HandleGameSettingsUpdated()
    {
        EvrarioEvents.GameSettingsUpdated -= HandleGameSettingsUpdated;
        new GameObject("CrossPromotionManager").AddComponent<Evrario.CrossPromotionManager>();
    }
}
