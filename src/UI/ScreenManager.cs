/*
 * Keeps the live screen instances in a list whose last entry is the top screen. A push can pop the
 * top first, then instantiates the new screen under the canvas and starts its transition in from
 * the former top. A pop takes the top out of the list at once and destroys it only after its
 * transition out, then raises the screen event of the uncovered screen. Destroyed entries are
 * removed whenever the top is read.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Events;
using Core.Utils;

namespace UI
{
    /// <summary>
    /// The stack of screens on the canvas. A pushed screen is put on the canvas and transitions
    /// in; a popped one transitions out and is removed. The back key backs out of the top screen
    /// when no popup is open.
    /// </summary>
    public class ScreenManager : MonoSingleton<ScreenManager>
    {
        public const string SCREEN_PATH = "Prefabs/Screens/";

        private List<Screen> m_screens = new List<Screen>();
        /// <summary>
        /// This is found on the first GetCanvas call and then kept. FindObjectOfType returns an
        /// arbitrary active Canvas when there are several.
        /// </summary>
        private Canvas m_canvas;

        protected override void Init()
        {
            GeneralEvents.SystemBackPressed += HandleBackPressed;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            GeneralEvents.SystemBackPressed -= HandleBackPressed;
        }

        public Canvas GetCanvas()
        {
            if (m_canvas == null)
            {
                m_canvas = FindObjectOfType<Canvas>();
            }

            return m_canvas;
        }

        public Screen PushScreen(string screenName, bool popCurrent = false)
        {
            // The name is appended to the folder, as in "Prefabs/Screens/StartScreen".
            // Resources.Load gives null for a missing prefab, which ends here with a warning and a
            // null result.
            GameObject prefab = Resources.Load(SCREEN_PATH + screenName) as GameObject;
            if (prefab == null)
            {
                Debug.LogWarning("Screen prefab not found: " + SCREEN_PATH + screenName);
                return null;
            }

            // GetComponent gives null when the prefab has no Screen component.
            return PushScreen(prefab.GetComponent<Screen>(), popCurrent);
        }

        public Screen PushScreen(Screen screenPrefab, bool popCurrent)
        {
            if (popCurrent)
            {
                // Popping first makes previous the screen that lay under the popped one. That
                // screen's SendScreenEvent fires inside PopScreen, before the new screen's event.
                PopScreen();
            }

            Screen previous = GetTopScreen();
            Screen screen = Instantiate<Screen>(screenPrefab, GetCanvas().transform, false);
            m_screens.Add(screen);

            // When the stack was empty there is no former screen, so the new screen passes its own
            // id.
            screen.StartTransitionIn(previous != null ? previous.GetScreenID() : screen.GetScreenID(), screen.TransitionedIn);
            screen.SendScreenEvent();

            return screen;
        }

        public void PopScreen()
        {
            Screen screen = GetTopScreen();
            if (screen == null)
            {
                return;
            }

            // The screen leaves the list before its outro ends, so a push or a back press during
            // the outro treats next as the top.
            m_screens.Remove(screen);
            Screen next = GetTopScreen();

            screen.StartTransitionOut(next != null ? next.GetScreenID() : screen.GetScreenID(), () =>
            {
                screen.TransitionedOut();
                Destroy(screen.gameObject);
            });

            if (next != null)
            {
                next.SendScreenEvent();
            }
        }

        private Screen GetTopScreen()
        {
            // Unity's == null is true for destroyed screens, so screens destroyed elsewhere are
            // dropped here.
            m_screens.RemoveAll(s => s == null);
            return m_screens.Count > 0 ? m_screens[m_screens.Count - 1] : null;
        }

        private void HandleBackPressed()
        {
            // Requiring more than one screen keeps the back key from removing the last screen. The
            // count is taken before destroyed entries are pruned.
            if (m_screens.Count > 1 && PopupBase.NumPopupsActive() == 0)
            {
                GetTopScreen().OnBackPressed();
            }
        }
    }
}
