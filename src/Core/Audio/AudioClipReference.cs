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

        public AudioClipReference() { }
        public AudioClipReference(string s, int i)
        {
            this.name = s;
            this.id = i;
            isMain = true;
        }
    }
}
