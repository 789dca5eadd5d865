/*
 * Plays a named Animator state and calls back STATE_LENGTH seconds later. A play counter lets only
 * the most recent call's callback fire. TransitionToScreen maps INTRO to the Intro state and OUTRO
 * to the Outro state, and does not use the screen id.
 */
using System;
using System.Collections;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Plays named states on the object's Animator and calls back when the state ends. A state is
    /// taken to last STATE_LENGTH seconds; playing another state first drops the earlier callback.
    /// </summary>
    public class UIAnimator : MonoBehaviour
    {
        public const float STATE_LENGTH = 0.5f;

        private const string ANIM_INTRO = "Intro";
        private const string ANIM_OUTRO = "Outro";

        public enum ScreenTransitionType
        {
            INTRO,
            OUTRO
        }

        [SerializeField]
        private Animator m_animator;

        /// <summary>
        /// Example: state A is played (count 1), then B within 0.5 s (count 2). A's wait ends with
        /// 1 ≠ 2 and drops its callback, while B's callback runs.
        /// </summary>
        private int m_playCount;

        public void PlayAnimation(string anim, Action onDone = null)
        {
            if (m_animator == null)
            {
                m_animator = GetComponent<Animator>();
            }

            // With no Animator found, the call still counts and still calls back.
            if (m_animator != null)
            {
                m_animator.Play(anim);
            }

            m_playCount++;

            // Unity cannot start a coroutine on an inactive object, so the callback runs at once
            // instead.
            if (!gameObject.activeInHierarchy)
            {
                if (onDone != null)
                {
                    onDone();
                }
                return;
            }

            StartCoroutine(WaitForStateEnd(m_playCount, onDone));
        }

        public void TransitionToScreen(ScreenID screenID, ScreenTransitionType transitionType, Action callback)
        {
            PlayAnimation(transitionType == ScreenTransitionType.INTRO ? ANIM_INTRO : ANIM_OUTRO, callback);
        }

        private IEnumerator WaitForStateEnd(int playNumber, Action onDone)
        {
            yield return new WaitForSeconds(STATE_LENGTH);

            if (playNumber == m_playCount && onDone != null)
            {
                onDone();
            }
        }
    }
}
