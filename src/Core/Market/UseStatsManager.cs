using Core.Utils;

namespace Core
{
    /// <summary>
    /// Counts on the device how often the game was started (boots) and how often it was started or
    /// brought back from the background (sessions).
    /// </summary>
    public class UseStatsManager : MonoSingleton<UseStatsManager>
    {
        private const string BOOT_COUNT = "stats_boot_count";
        private const string SESSION_COUNT = "stats_session_count";

        protected override void Init()
        {
            SaveDataManager.SetInt(BOOT_COUNT, GetNumberOfBoots() + 1);
            StartSession();
        }

        void OnApplicationPause(bool isPaused)
        {
            if (!isPaused)
            {
                StartSession();
            }
        }

        void StartSession()
        {
            SaveDataManager.SetInt(SESSION_COUNT, GetNumberOfSessions() + 1);
        }

        public int GetNumberOfBoots()
        {
            return SaveDataManager.GetInt(BOOT_COUNT, 0);
        }

        public int GetNumberOfSessions()
        {
            return SaveDataManager.GetInt(SESSION_COUNT, 0);
        }
    }
}
