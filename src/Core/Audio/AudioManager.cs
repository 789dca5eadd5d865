/*
 * A singleton that turns an AudioMixer into playable channels and keeps the mute settings. Start
 * builds one AudioChannel child object per mixer group, in the order FindMatchingGroups returns
 * them, so the CHANNEL_* constants index into that list. Start then loads the saved settings.
 * Playback picks a path from the channel number: an in-range index plays on that channel; an
 * out-of-range index (such as CHANNEL_ONESHOT) uses the round-robin one-shot channels for
 * PlayOneShot, or a spatial clip at the manager's position. The enable flags never touch channels
 * directly. They only choose which mixer snapshot is active, and they are persisted as JSON in
 * persistentDataPath.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using Core.Utils;
using System.IO;

namespace Core.Audio
{
    //AudioManager handles setup of AudioChannel.
    public class AudioManager : MonoSingleton<AudioManager>
    {
        public const string PREFAB_NAME = "Prefabs/AudioManager";
        /// <summary>
        /// Any out-of-range channel, this -1 included, takes a fallback path in Play and
        /// PlayOneShot.
        /// </summary>
        public const int CHANNEL_ONESHOT = -1;
        public const int CHANNEL_MASTER = 0;
        public const int CHANNEL_MUSIC = 1;
        public const int CHANNEL_SFX = 2;

        private const string SAVE_FILE = "audio_settings.txt";
        private const string SFX_KEY = "sfx_key";
        private const string MUSIC_KEY = "music_key";
        private const string AUDIO_KEY = "audio_key";

        [SerializeField] private AudioClipGroup m_audioClips;
        [SerializeField] private AudioMixer m_audioMixer;
        [SerializeField] private AudioMixerSnapshot m_allSnapshot;
        [SerializeField] private AudioMixerSnapshot m_noneSnapshot;
        [SerializeField] private AudioMixerSnapshot m_musicSnapshot;
        [SerializeField] private AudioMixerSnapshot m_sfxSnapshot;
        /// <summary>
        /// The names of these groups select which created channels join the one-shot rotation.
        /// </summary>
        [SerializeField] private AudioMixerGroup[] m_oneShotGroups;

        private List<AudioChannel> m_channels = new List<AudioChannel>();
        private List<AudioChannel> m_oneShotChannels = new List<AudioChannel>();
        private bool m_sfxEnabled = true;
        private bool m_musicEnabled = true;
        private bool m_audioEnabled = true;
        private float m_musicPausePosition;
        /// <summary>
        /// The next slot in m_oneShotChannels; it wraps back to 0 after the last one.
        /// </summary>
        private int m_oneShotIndex = 0;

        public bool AudioEnabled
        {
            get
            {
                return m_audioEnabled;
            }
        }

        public bool MusicEnabled
        {
            get
            {
                return m_musicEnabled;
            }
        }

        public bool SFXEnabled
        {
            get
            {
                return m_sfxEnabled;
            }
        }

        /// <summary>
        /// Loads and instantiates the Resources prefab only when no AudioManager exists in the
        /// scene. If the prefab is missing, nothing is created.
        /// </summary>
        public static void Instantiate()
        {
            AudioManager audioManager = FindObjectOfType(typeof(AudioManager)) as AudioManager;

            if (audioManager == null)
            {
                GameObject go = Resources.Load(PREFAB_NAME) as GameObject;
                if (go != null)
                {
                    Instantiate<GameObject>(go);
                }
            }
        }

        /// <summary>
        /// Only this toggle sends an analytics event, and it sends it before the state changes.
        /// Without save = true the change lasts only for the current run.
        /// </summary>
        public void SetAudioEnable(bool enable, bool save = false, bool sendAnalytic = true)
        {
            if (sendAnalytic)
            {
                Analytics.Dispatcher.SendEvent("sound_toggled", "status", enable ? "on" : "off");
            }

            m_audioEnabled = enable;
            UpdateChannels();
            if (save)
            {
                WriteAudioSettingsToFile();
            }
        }

        public void SetSFXEnable(bool enable, bool save = false)
        {
            m_sfxEnabled = enable;
            UpdateChannels();
            if (save)
            {
                WriteAudioSettingsToFile();
            }
        }

        public void SetMusicEnable(bool enable, bool save = false)
        {
            m_musicEnabled = enable;
            UpdateChannels();
            if (save)
            {
                WriteAudioSettingsToFile();
            }
        }

        /// <summary>
        /// Maps the three flags onto exactly one snapshot, switching instantly with a transition
        /// time of 0. The master flag overrides the others: with audio off, the none snapshot wins
        /// even if music and SFX are both on.
        /// </summary>
        public void UpdateChannels()
        {
            if (m_audioEnabled)
            {
                if (m_musicEnabled && m_sfxEnabled)
                {
                    m_allSnapshot.TransitionTo(0);
                }
                else if (m_musicEnabled && !m_sfxEnabled)
                {
                    m_musicSnapshot.TransitionTo(0);
                }
                else if (!m_musicEnabled && m_sfxEnabled)
                {
                    m_sfxSnapshot.TransitionTo(0);
                }
                else
                {
                    m_noneSnapshot.TransitionTo(0);
                }
            }
            else
            {
                m_noneSnapshot.TransitionTo(0);
            }
        }

        /// <summary>
        /// Switches to the none snapshot without changing any flag, so a later UpdateChannels call
        /// restores the snapshot that the flags select.
        /// </summary>
        public void MuteForAds()
        {
            m_noneSnapshot.TransitionTo(0);
        }


        /// <summary>
        /// PopulateChannels must run before the settings are read, because the channels have to
        /// exist for playback. Reading the settings only calls UpdateChannels, which switches
        /// snapshots.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            PopulateChannels();

            ReadAudioSettingsFromFile();
        }
        /// <summary>
        /// Left empty; the channels are built in Start instead.
        /// </summary>
        protected override void Init() { }

        private void PopulateChannels()
        {
            m_channels = new List<AudioChannel>();
            // An empty path pattern matches every group in the mixer. Each group gets a channel at
            // the same index, with the index appended to its object name.
            AudioMixerGroup[] groups = m_audioMixer.FindMatchingGroups(string.Empty);

            for (int i = 0; i < groups.Length; i++)
            {
                string channelName = string.Format("{0} Channel ({1})"
                    , groups[i].name
                    , i);

                GameObject go = new GameObject(channelName);

                AudioChannel channel = go.AddComponent<AudioChannel>();
                channel.transform.SetParent(transform);
                channel.Init(groups[i]);
                m_channels.Add(channel);
            }

            CreateOneShotChannels();
        }

        /// <summary>
        /// Collects every created channel whose mixer group name equals one of m_oneShotGroups.
        /// With no one-shot groups configured, the list stays as it was.
        /// </summary>
        private void CreateOneShotChannels()
        {
            if (m_oneShotGroups.Length > 0)
            {
                m_oneShotChannels = new List<AudioChannel>();
                for (int i = 0; i < m_channels.Count; i++)
                {
                    for (int j = 0; j < m_oneShotGroups.Length; j++)
                    {
                        if (m_oneShotGroups[j].name == m_channels[i].GetAudioMixerGroup().name)
                        {
                            m_oneShotChannels.Add(m_channels[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// No bounds check here: a bad index throws ArgumentOutOfRangeException. The same holds for
        /// GetAudioSourceForChannel, GetChannel, PauseChannel and UnpauseChannel.
        /// </summary>
        public void SetLooping(int channel, bool looping, GameObject instigator = null)
        {
            m_channels[channel].SetLooping(looping, instigator);
        }

        /// <summary>
        /// An unknown name resolves to a blank reference, which the channel receives as-is.
        /// </summary>
        public void Play(string clipName, int channel = CHANNEL_MASTER, ulong delay = 0u, bool force = true, bool looping = false, System.Action callback = null, GameObject instigator = null)
        {
            AudioClipReference clipRef = m_audioClips.GetClipFromName(clipName);
            Play(clipRef, channel, delay, force, looping, callback, instigator);
        }

        public void Play(AudioClipReference clipRef, int channel = CHANNEL_MASTER, ulong delay = 0u, bool force = true, bool looping = false, System.Action callback = null, GameObject instigator = null)
        {
            if (channel >= 0 && channel < m_channels.Count)
            {
                m_channels[channel].Play(clipRef, delay, force, looping, callback, instigator);
            }
            else
            {
                PlayClipAtPoint(clipRef, transform.position);
            }
        }

        public AudioSource GetAudioSourceForChannel(int channel)
        {
            return m_channels[channel].GetAudioSource();
        }

        public void Stop(int channel = CHANNEL_MASTER)
        {
            if (m_channels != null && channel >= 0 && channel < m_channels.Count)
            {
                m_channels[channel].Stop();
            }
        }

        public class AudioCategory
        {
            public const int SFX = CHANNEL_SFX;
        }

        /// <summary>
        /// Uses CHANNEL_ONESHOT, so it always skips the direct channel path and goes to the
        /// rotation when one exists.
        /// </summary>
        public void PlayOneShot(string clipName)
        {
            PlayOneShot(clipName, CHANNEL_ONESHOT);
        }

        public void PlayOneShot(string clipName, int channel, float volume = 1)
        {
            if (m_audioClips != null)
            {
                PlayOneShot(m_audioClips.GetClipFromName(clipName), channel, volume);
            }
        }

        /// <summary>
        /// Tries three paths in order: a direct channel when the index is in range, then the
        /// round-robin one-shot channels, then AudioSource.PlayClipAtPoint at the manager's
        /// position.
        /// </summary>
        public void PlayOneShot(AudioClipReference clip, int channel = CHANNEL_MASTER, float volume = 1)
        {
            if (channel >= 0 && channel < m_channels.Count)
            {
                m_channels[channel].PlayOneShot(clip, volume);
            }
            else if (m_oneShotChannels != null && m_oneShotChannels.Count > 0)
            {
                PlayOneShotChannel(clip, volume);
            }
            else
            {
                PlayClipAtPoint(clip, transform.position);
            }
        }

        /// <summary>
        /// Round-robin over the one-shot channels: with three, successive calls use 0, 1, 2, 0. The
        /// volume set here stays on that channel until something changes it again.
        /// </summary>
        private void PlayOneShotChannel(AudioClipReference clip, float volume)
        {
            AudioChannel audioChannel = m_oneShotChannels[m_oneShotIndex];
            audioChannel.SetVolume(volume);
            audioChannel.Play(clip, 0, true);
            m_oneShotIndex++;

            if (m_oneShotIndex >= m_oneShotChannels.Count)
            {
                m_oneShotIndex = 0;
            }
        }

        /// <summary>
        /// Returns silently when the reference has no clip. Otherwise Unity's
        /// AudioSource.PlayClipAtPoint creates a temporary source at the position.
        /// </summary>
        public void PlayClipAtPoint(AudioClipReference clip, Vector3 position = new Vector3())
        {
            if (clip.audioClip == null)
            {
                return;
            }

            AudioSource.PlayClipAtPoint(clip.audioClip, position);
        }

        public AudioChannel GetChannel(int channel = CHANNEL_MASTER)
        {
            return m_channels[channel];
        }

        public AudioClipGroup GetAudioClips()
        {
            return m_audioClips;
        }

        public AudioClipReference GetClipAtIndex(int i)
        {
            return m_audioClips.GetClipAtIndex(i);
        }

        public AudioMixer GetAudioMixer()
        {
            return m_audioMixer;
        }

        /// <summary>
        /// A missing file, or a file without the music key, writes the current flags back out, so a
        /// first run saves all three as true. When the music key is present, the sfx and audio keys
        /// are also read as bools and the matching snapshot is applied.
        /// </summary>
        private void ReadAudioSettingsFromFile()
        {
            string path = System.IO.Path.Combine(Application.persistentDataPath, SAVE_FILE);

            if (System.IO.File.Exists(path))
            {
                string data = System.IO.File.ReadAllText(path);
                Hashtable settings = JSON.JsonDecode(data) as Hashtable;

                if (settings.ContainsKey(MUSIC_KEY))
                {
                    m_musicEnabled = (bool)settings[MUSIC_KEY];
                    m_sfxEnabled = (bool)settings[SFX_KEY];
                    m_audioEnabled = (bool)settings[AUDIO_KEY];
                    UpdateChannels();
                }
                else
                {
                    WriteAudioSettingsToFile();
                }
            }
            else
            {
                WriteAudioSettingsToFile();
            }
        }

        private void WriteAudioSettingsToFile()
        {
            string path = System.IO.Path.Combine(Application.persistentDataPath, SAVE_FILE);

            Hashtable settings = new Hashtable();
            settings.Add(MUSIC_KEY, m_musicEnabled);
            settings.Add(SFX_KEY, m_sfxEnabled);
            settings.Add(AUDIO_KEY, m_audioEnabled);

            string data = JSON.JsonEncode(settings);

            // The old file is deleted first so that AppendText starts from an empty file, leaving
            // only the new JSON in it.
            if (System.IO.File.Exists(path))
            {
                File.Delete(path);
            }

            StreamWriter writer = File.AppendText(path);
            writer.Write(data);
            writer.Close();
        }

        public void PauseChannel(int channel = CHANNEL_MASTER, float time = 0)
        {
            m_channels[channel].Pause(time);
        }

        public void UnpauseChannel(int channel = CHANNEL_MASTER, float time = 0)
        {
            m_channels[channel].Unpause(time);
        }
    }
}
