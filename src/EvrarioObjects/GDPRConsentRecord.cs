/*
 * The player's privacy consents; each Element is one consent sent by the gdpr/consent request.
 */
using System.Collections;

namespace EvrarioObjects
{
    [System.Serializable]
    public class GDPRConsentRecord
    {
        [System.Serializable]
        public class Element
        {
            public string consentType;
            public bool agreed;
            public long timeAgreed;

            /// <summary>
            /// The keys are snake_case. With includeTime false the table has only consent_type and
            /// agreed, and timeAgreed is left out.
            /// </summary>
            public Hashtable GenerateHashTable(bool includeTime)
            {
                Hashtable table = new Hashtable();
                table.Add("consent_type", consentType);
                table.Add("agreed", agreed);
                if (includeTime)
                {
                    table.Add("time_agreed", timeAgreed);
                }
                return table;
            }
        }

        public Element[] consentList;
    }
}
