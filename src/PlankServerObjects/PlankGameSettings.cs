/*
 * The game's settings with this game's own gameplay part.
 */
namespace PlankServerObjects
{
    [System.Serializable]
    public class PlankGameSettings : EvrarioObjects.GameSettings
    {
        [System.Serializable]
        public class GameplaySettings
        {
            public bool plankWaitsForPlayerToTurn = true;
        }

        public GameplaySettings gameplaySettings = new GameplaySettings();
    }
}
