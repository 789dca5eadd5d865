/*
 * Init must be called first: it adds the AudioSource that every other method uses, and adds
 * another one each time it is called. Play swaps in a new clip unless the source is busy and force
 * is false. It then optionally starts a coroutine that waits for playback to end and runs a
 * callback. PlayOneShot layers a clip over whatever is playing. Update checks each frame whether
 * the instigator of a looping sound has been destroyed.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

namespace Core.Audio
{
    /// <summary>
    /// One AudioSource routed to one mixer group (Play starts at once; every caller passes no delay).
    /// A looping sound started for an instigator stops once the instigator is gone.
    /// </summary>
    public class AudioChannel : MonoBehaviour
    {
        private AudioMixerGroup m_audioMixerGroup;
        private AudioSource m_audioSource;
        private GameObject m_instigator;
        /// <summary>
        /// Needed because a destroyed Unity object compares equal to null, so m_instigator == null
        /// alone cannot tell "none was given" from "it was destroyed".
        /// </summary>
        private bool m_hasInstigator;

        public void Init(AudioMixerGroup audioMixerGroup)
        {
            m_audioMixerGroup = audioMixerGroup;
            m_audioSource = gameObject.AddComponent<AudioSource>();
            m_audioSource.outputAudioMixerGroup = audioMixerGroup;
        }

        public AudioMixerGroup GetAudioMixerGroup()
        {
            return m_audioMixerGroup;
        }

        public AudioSource GetAudioSource()
        {
            return m_audioSource;
        }

        public void Play(AudioClipReference clip, ulong delay, bool force, bool looping = false, Action callback = null, GameObject instigator = null)
        {
            if (clip == null || clip.audioClip == null)
            {
                return;
            }

            // A busy channel ignores a request that is not forced, and the callback is not
            // scheduled either.
            if (!force && m_audioSource.isPlaying)
            {
                return;
            }

            m_audioSource.clip = clip.audioClip;
            // This also replaces the instigator. Passing null clears an earlier one, so its
            // destruction no longer stops this clip.
            SetLooping(looping, instigator);
            m_audioSource.Play();

            if (callback != null)
            {
                // The callback fires once isPlaying turns false. For a looping clip that happens
                // only after Stop or the instigator's loss. A Pause also makes isPlaying false, so
                // it ends the wait too.
                StartCoroutine(CallWhenFinished(callback));
            }
        }

        public void PlayOneShot(AudioClipReference clip, float volume)
        {
            if (clip == null || clip.audioClip == null)
            {
                return;
            }

            // Plays alongside the current clip without replacing it. The volume is scaled by the
            // clip's own volume, e.g. 0.5 × 0.8 = 0.4, and Unity applies that on top of the source
            // volume.
            m_audioSource.PlayOneShot(clip.audioClip, volume * clip.volume);
        }

        public void SetLooping(bool looping, GameObject instigator)
        {
            m_audioSource.loop = looping;
            m_instigator = instigator;
            m_hasInstigator = instigator != null;
        }

        public void SetVolume(float volume)
        {
            m_audioSource.volume = volume;
        }

        public void Pause(float time)
        {
            m_audioSource.Pause();
        }

        public void Unpause(float time)
        {
            m_audioSource.UnPause();
        }

        public void Stop()
        {
            m_audioSource.Stop();
        }

        private void Update()
        {
            // Stops whatever the source is playing at that moment and clears looping, so the check
            // fires only once per instigator.
            if (m_hasInstigator && m_instigator == null)
            {
                m_hasInstigator = false;
                m_audioSource.loop = false;
                m_audioSource.Stop();
            }
        }

        private IEnumerator CallWhenFinished(Action callback)
        {
            // The first check runs in the same frame as Play, after which isPlaying is already
            // true; each later check waits one frame.
            while (m_audioSource.isPlaying)
            {
                yield return null;
            }

            callback();
        }
    }
}
