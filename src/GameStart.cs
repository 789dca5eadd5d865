/*
 * The game's start. Creates the singletons that are registered under their base type, then sets
 * going what nothing else starts: save data (the cloud load once the player exists), the player,
 * game settings, products, bank, inventory, pending mutations, ads, cross promotion (after the
 * settings), audio, analytics with its local storage, use stats and the quest system.
 */
using Core.Utils;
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
        _ = MonoSingleton<Evrario.Market.ProductManager>.Instance;
        _ = MonoSingleton<Evrario.Market.BankManager>.Instance;
        _ = MonoSingleton<Evrario.Market.InventoryItemManager>.Instance;
        _ = MonoSingleton<Evrario.MutationHistoryManager>.Instance;
        _ = MonoSingleton<Core.Ads.AdsManager>.Instance;
        _ = MonoSingleton<Core.UseStatsManager>.Instance;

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
        _ = MonoSingleton<Evrario.CrossPromotionManager>.Instance;
    }
}
