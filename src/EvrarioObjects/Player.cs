/*
 * A player as the users endpoint answers it, with the acquisition data the game can send.
 */
using System.Collections;

namespace EvrarioObjects
{
    [System.Serializable]
    public class Player
    {
        [System.Serializable]
        public class Acquisition
        {
            public string mediaSource;
            public string campaign;

            public Hashtable GenerateHashTable()
            {
                Hashtable table = new Hashtable();
                table.Add("media_source", mediaSource);
                table.Add("campaign", campaign);
                return table;
            }
        }

        public string objectID;
        public string name;
        public string country;
    }
}
