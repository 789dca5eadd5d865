using Core.Utils;
using UI;
using UnityEngine;

namespace Core.Logging
{
    /// <summary>
    /// Logs each change of the screen the player is on.
    /// </summary>
    public class MenuObserver : MonoSingleton<MenuObserver>
    {
        public void SetCurrentScreen(ScreenID screen)
        {
            Debug.Log("Screen: " + screen);
        }
    }
}
