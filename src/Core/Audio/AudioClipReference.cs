/*
 * A serializable entry pairing an AudioClip with a lookup name, id, volume and main flag.
 */
using UnityEngine;

namespace Core.Audio
{
    [System.Serializable]
    public class AudioClipReference
    {
        public AudioClip audioClip;
        public string name;
        public bool isMain;
        public float volume = 1;
        public int id = -1;

        /// <summary>
        /// Leaves id at -1, volume at 1 and isMain false.
        /// </summary>
        public AudioClipReference() { }
        /// <summary>
        /// This is the only constructor that sets isMain to true.
        /// </summary>
        public AudioClipReference(string name, int id)
        {
            this.name = name;
            this.id = id;
            isMain = true;
        }
    }
}
