/*
 * One stored bucket of the player's cloud save, as player-game-multi-storage and
 * player-game_storage answer it.
 */
using System.Collections;

namespace EvrarioObjects
{
    [System.Serializable]
    public class GameStorage
    {
        public string storageKey;
        public Hashtable data;
    }
}
