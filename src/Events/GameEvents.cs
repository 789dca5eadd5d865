/*
 * Static game-wide events, each with a Send method that raises it only when at least one handler
 * is subscribed, so a send with no listeners does nothing. Listeners attach and detach through the
 * event itself. Handlers run synchronously inside the Send call, in the order they were added, so
 * a sender continues only after every listener has returned.
 */
using System;

public static class GameEvents
{
    public static event Action Continue;
    public static void SendContinueEvent()
    {
        if (Continue != null)
            Continue();
    }

    public static event Action Reset;
    public static void SendResetEvent()
    {
        if (Reset != null)
            Reset();
    }

    /// <summary>
    /// A handler receives the chosen player model and whether it is still locked.
    /// </summary>
    public delegate void SelectedItemDelegate(PlayerModelAccessor item, bool locked);

    public static event SelectedItemDelegate SelectedItem;
    public static void SendSelectedItemEvent(PlayerModelAccessor item, bool locked)
    {
        if (SelectedItem != null)
            SelectedItem(item, locked);
    }

    public static event Action ScoreUpdated;
    public static void SendScoreUpdatedEvent()
    {
        if (ScoreUpdated != null)
            ScoreUpdated();
    }

    /// <summary>
    /// Unlocking an animal and the end of its unlock animation are raised as separate events. Both
    /// pass the same FollowController, so a listener can match them up.
    /// </summary>
    public static event Action<FollowController> AnimalUnlocked;
    public static void SendAnimalUnlockedEvent(FollowController animal)
    {
        if (AnimalUnlocked != null)
            AnimalUnlocked(animal);
    }

    public static event Action<FollowController> AnimalUnlockAnimComplete;
    public static void SendAnimalUnlockAnimCompleteEvent(FollowController animal)
    {
        if (AnimalUnlockAnimComplete != null)
            AnimalUnlockAnimComplete(animal);
    }

    public static event Action NoAdsBought;
    public static void SendNoAdsBoughtEvent()
    {
        if (NoAdsBought != null)
            NoAdsBought();
    }

    public static event Action BonusCollected;
    public static void SendBonusCollectedEvent()
    {
        if (BonusCollected != null)
            BonusCollected();
    }
}
