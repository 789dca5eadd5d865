using Core.Utils;
using UI;
using UnityEngine;

namespace Core.Logging
{
    /// <summary>
    /// Keeps the screen the player is on and logs each change.
    /// </summary>
    public class MenuObserver : MonoSingleton<MenuObserver>
    {
        private ScreenID m_currentScreen;

        public void SetCurrentScreen(ScreenID screen)
        {
            m_currentScreen = screen;
            Debug.Log("Screen: " + screen);
        }

        public ScreenID GetCurrentScreen()
        {
            return m_currentScreen;
        }
    }
}
