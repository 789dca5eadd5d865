/*
 * Base class for UI screens, each identified by a serialized ScreenID. Back presses and background
 * clicks pop the screen through ScreenManager by default. Transitions run through an optional
 * UIAnimator. When there is no animator, the finished callback runs at once, so callers'
 * transition sequences still continue. Widgets load from Resources and are parented to the screen.
 * SendScreenEvent reports the screen's ID to MenuObserver.
 */
using UnityEngine;

using Core.Logging;
using Core.Events;
using Core.Audio;
using Core.Utils;

namespace UI
{
    public class Screen : RequestBaseBehaviour
    {
        [SerializeField]
        private ScreenID m_screenID;

        [SerializeField]
        protected UIAnimator m_uiAnimator;

        private const float BANNER_AD_HEIGHT = 200;
        private const float SCREEN_HEIGHT = 2208;

        public ScreenID GetScreenID()
        {
            return m_screenID;
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void PlayAudioClip(string name)
        {
            MonoSingleton<AudioManager>.Instance.PlayOneShot(name);
        }

        // Should override if screen needs to prevent screen transition
        public virtual void OnBackPressed()
        {
            MonoSingleton<ScreenManager>.Instance.PopScreen();
        }

        public virtual void TransitionedIn()
        {
        }

        public virtual void TransitionedOut()
        {
        }

        /// <summary>
        /// Behaves the same as the default back press unless a subclass overrides it.
        /// </summary>
        public virtual void OnBlackClicked()
        {
            MonoSingleton<ScreenManager>.Instance.PopScreen();
        }

        public void StartTransitionOut(ScreenID targetScreenID, System.Action finishedCallback = null)
        {
            if (m_uiAnimator != null)
            {
                // The outro is given the screen being moved to, so the animator can pick a
                // transition for that target.
                m_uiAnimator.TransitionToScreen(targetScreenID, UIAnimator.ScreenTransitionType.OUTRO, finishedCallback);
            }
            else if (finishedCallback != null)
            {
                // The callback runs synchronously here, before StartTransitionOut returns.
                finishedCallback();
            }
        }

        public void StartTransitionIn(ScreenID previousScreenID, System.Action finishedCallback = null)
        {
            if (m_uiAnimator != null)
            {
                // The intro is given the screen being left rather than this one.
                m_uiAnimator.TransitionToScreen(previousScreenID, UIAnimator.ScreenTransitionType.INTRO, finishedCallback);
            }
            else if (finishedCallback != null)
            {
                finishedCallback();
            }
        }

        public T LoadWidgetFromResources<T>(string prefabName) where T : BaseBehaviour
        {
            // Example: prefabName "Timer" loads "Prefabs/Widgets/Timer".
            GameObject prefab = Resources.Load("Prefabs/Widgets/" + prefabName) as GameObject;

            // With worldPositionStays false, the widget keeps the prefab's local layout under this
            // screen.
            GameObject widgetObject = Instantiate(prefab, transform, false);

            // Returns null if the widget lacks a component of type T.
            return widgetObject.GetComponent<T>();

        }

        public virtual void SendScreenEvent()
        {
            MonoSingleton<MenuObserver>.Instance.SetCurrentScreen(GetScreenID());
        }
    }
}
