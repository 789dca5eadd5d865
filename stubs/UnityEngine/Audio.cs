// Stands in for the Unity engine: audio (AudioClip, AudioSource, and UnityEngine.Audio's mixer, groups and
// snapshots). No sound is output; the sources keep their state.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float m_length = 1f;

        public AudioClip()
        {
        }

        // Stand-in: a named placeholder clip.
        public AudioClip(string name)
        {
            m_name = name;
        }

        // In seconds; settable in the stand-in (default 1 s).
        public float length
        {
            get { return m_length; }
            set { m_length = value; }
        }
    }

    public sealed class AudioSource : Behaviour, IEngineTick
    {
        private AudioClip m_clip;
        private bool m_loop;
        private float m_volume = 1f;
        private bool m_playing;
        private bool m_paused;
        private float m_playTime;
        private AudioMixerGroup m_outputGroup;

        public AudioClip clip
        {
            get { return m_clip; }
            set { m_clip = value; }
        }

        public bool loop
        {
            get { return m_loop; }
            set { m_loop = value; }
        }

        public float volume
        {
            get { return m_volume; }
            set { m_volume = Mathf.Clamp(value, 0f, 1f); }
        }

        public AudioMixerGroup outputAudioMixerGroup
        {
            get { return m_outputGroup; }
            set { m_outputGroup = value; }
        }

        public bool isPlaying
        {
            get { return m_playing && !m_paused && isActiveAndEnabled; }
        }

        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (m_clip == null)
            {
                return;
            }
            m_playing = true;
            m_paused = false;
            m_playTime = 0f;
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
            m_playTime = 0f;
        }

        public void Pause()
        {
            if (m_playing)
            {
                m_paused = true;
            }
        }

        public void UnPause()
        {
            m_paused = false;
        }

        /// <summary>
        /// Empty in this stub: the clip is neither played nor tracked, whereas Unity plays it once
        /// through this source, scaled by volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }

        /// <summary>
        /// Empty in this stub, whereas Unity creates a temporary source at the position, plays the
        /// clip and removes the source afterwards.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
        }

        void IEngineTick.EngineTick(float deltaTime)
        {
            if (!m_playing || m_paused || m_clip == null)
            {
                return;
            }
            m_playTime += deltaTime;
            if (m_playTime >= m_clip.length)
            {
                if (m_loop)
                {
                    m_playTime = 0f;
                }
                else
                {
                    m_playing = false;
                }
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();

        // Stand-in: the snapshot last transitioned to.
        public AudioMixerSnapshot CurrentSnapshot { get; internal set; }

        // Stand-in: builds the mixer's groups and snapshots (in Unity they come from the asset).
        public AudioMixerGroup AddGroup(string name)
        {
            AudioMixerGroup group = new AudioMixerGroup(name);
            m_groups.Add(group);
            return group;
        }

        public AudioMixerSnapshot AddSnapshot(string name)
        {
            AudioMixerSnapshot snapshot = new AudioMixerSnapshot(name);
            snapshot.m_mixer = this;
            return snapshot;
        }

        // An empty path gives every group; otherwise the groups whose name contains it.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            List<AudioMixerGroup> result = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup g in m_groups)
            {
                // The match ignores case and looks only at the group's own name, not at the
                // slash-separated path from the master group that Unity matches.
                if (string.IsNullOrEmpty(subPath) || g.name.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    result.Add(g);
                }
            }
            return result.ToArray();
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixerGroup()
        {
        }

        public AudioMixerGroup(string name)
        {
            m_name = name;
        }
    }

    public class AudioMixerSnapshot : Object
    {
        internal AudioMixer m_mixer;

        public AudioMixerSnapshot()
        {
        }

        public AudioMixerSnapshot(string name)
        {
            m_name = name;
        }

        /// <summary>
        /// Unity blends to this snapshot over timeToReach seconds; here timeToReach is ignored and
        /// the switch is immediate, and a snapshot not made by AddSnapshot changes nothing.
        /// </summary>
        public void TransitionTo(float timeToReach)
        {
            if (m_mixer != null)
            {
                m_mixer.CurrentSnapshot = this;
            }
        }
    }
}
