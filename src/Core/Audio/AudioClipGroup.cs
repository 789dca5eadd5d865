/*
 * A ScriptableObject asset holding the list of named audio clips that AudioManager plays. Lookups
 * go either by list index or by name. When nothing matches, both lookups return an empty
 * AudioClipReference rather than null, and AudioManager.PlayClipAtPoint skips playback when the
 * clip is null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core.Audio
{
    [CreateAssetMenu(menuName = "Audio/Audio Clip Group")]
    public class AudioClipGroup : ScriptableObject
    {
        public const string SFX_POPUP_APPEARS = "AUDIO_SFX_POPUP_APPEARS";
        public const string SFX_PRESSED_STAR = "AUDIO_SFX_PRESSED_STAR";
        public const string SFX_NOT_NOW = "AUDIO_SFX_NOT_NOW";
        public const string SFX_CONFIRM = "AUDIO_SFX_CONFIRM";
        public const string SFX_LEAVE_FEEDBACK = "AUDIO_SFX_LEAVE_FEEDBACK";
        public const string XP_CUSTOMIZE_ITEM_EQUIPPED = "AUDIO_XP_CUSTOMIZE_ITEM_EQUIPPED";
        public const string XP_AUDIO_BACK = "AUDIO_XP_AUDIO_BACK";
        public const string XP_REROLL = "AUDIO_XP_REROLL";
        public const string XP_EQUIP_PRESSED = "AUDIO_XP_EQUIP_PRESSED";

        public List<AudioClipReference> audioClips;

        /// <summary>
        /// Unity calls Reset when the asset is created or reset in the editor. It seeds nine named
        /// entries with ids 0 to 8 and leaves every audioClip unassigned.
        /// </summary>
        private void Reset()
        {
            audioClips = new List<AudioClipReference>()
            {
                new AudioClipReference(SFX_POPUP_APPEARS, 0),
                new AudioClipReference(SFX_PRESSED_STAR, 1),
                new AudioClipReference(SFX_NOT_NOW, 2),
                new AudioClipReference(SFX_CONFIRM, 3),
                new AudioClipReference(SFX_LEAVE_FEEDBACK, 4),
                new AudioClipReference(XP_CUSTOMIZE_ITEM_EQUIPPED, 5),
                new AudioClipReference(XP_AUDIO_BACK, 6),
                new AudioClipReference(XP_REROLL, 7),
                new AudioClipReference(XP_EQUIP_PRESSED, 8),
            };
        }

        /// <summary>
        /// An empty list yields a blank reference with id -1. Any index outside the list falls back
        /// to entry 0: with nine entries, i = 12 or i = -1 both return entry 0.
        /// </summary>
        public AudioClipReference GetClipAtIndex(int i)
        {
            if (audioClips.Count <= 0)
            {
                return new AudioClipReference();
            }

            if (i >= audioClips.Count || i < 0)
            {
                i = 0;
            }

            return audioClips[i];
        }

        /// <summary>
        /// A linear scan using ordinal string equality returns the first entry with that name. A
        /// missing name returns a blank reference, and its null audioClip makes playback a no-op.
        /// </summary>
        public AudioClipReference GetClipFromName(string s)
        {
            for (int i = 0; i < audioClips.Count; i++)
            {
                if (audioClips[i].name == s)
                {
                    return audioClips[i];
                }
            }

            return new AudioClipReference();
        }
    }
}
