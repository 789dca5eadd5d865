/*
 * Events of the backend layer: a player created or swapped, the country code known to the server,
 * and game settings, inventory items and bank fetched.
 */
using EvrarioObjects;

namespace Evrario.Utils
{
    /// <summary>
    /// Static events for the whole app. Each Send method checks for null, so raising an event with
    /// no subscribers does nothing.
    /// </summary>
    public class EvrarioEvents
    {
        public delegate void PlayerDelegate(Player player);
        public delegate void EventDelegate();

        public static event PlayerDelegate NewPlayer;
        /// <summary>
        /// Called when a player has been created; every NewPlayer handler receives the same Player
        /// object.
        /// </summary>
        public static void SendNewPlayerEvent(Player player)
        {
            if (NewPlayer != null)
                NewPlayer(player);
        }

        public static event PlayerDelegate PlayerSwappedAccount;

        public static event EventDelegate ServerRecievedCountryCode;
        public static void SendServerRecievedCountryCodeEvent()
        {
            if (ServerRecievedCountryCode != null)
                ServerRecievedCountryCode();
        }

        public static event EventDelegate GameSettingsUpdated;
        public static void SendGameSettingsUpdatedEvent()
        {
            if (GameSettingsUpdated != null)
                GameSettingsUpdated();
        }

        public static event EventDelegate InventoryItemsFetched;
        public static void SendInventoryItemsFetchedEvent()
        {
            if (InventoryItemsFetched != null)
                InventoryItemsFetched();
        }

        public static event EventDelegate BankFetched;
        public static void SendBankFetchedEvent()
        {
            if (BankFetched != null)
                BankFetched();
        }
    }
}
