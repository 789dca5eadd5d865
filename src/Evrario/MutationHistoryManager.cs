/*
 * Bank and inventory changes made on the device, kept (in PlayerPrefs) until the server has
 * confirmed them. Balances read by the managers are the server's plus these pending changes. Each
 * change is sent at once through PartialOnlineData (pending ones again at the next start); when the
 * server confirms, the sent changes are dropped and the bank and inventory managers take the
 * server's new balances.
 */
using System.Collections.Generic;
using UnityEngine;
using EvrarioObjects;
using KangaRequests;

namespace Evrario
{
    public class MutationHistoryManager : Core.Utils.MonoSingleton<MutationHistoryManager>
    {
        public enum MutationObjectType
        {
            BANK,
            INVENTORY
        }

        [System.Serializable]
        public class Mutation
        {
            /// <summary>
            /// Taken from History.nextIndex, so each change gets the next number, and numbers are
            /// not reused after confirmed changes are dropped.
            /// </summary>
            public int mutationIndex;
            // Always MUTATION_TYPE_DELTA: amount is added to the balance.
            public string type;
            public int amount;
            public string description;
            public MutationObjectType objectType;
            /// <summary>
            /// Currency code for BANK and item code for INVENTORY; GetMutation matches it exactly,
            /// together with objectType.
            /// </summary>
            public string objectKey;
        }

        [System.Serializable]
        private class History
        {
            /// <summary>
            /// Saved with the list, so counting resumes from the stored value after a restart.
            /// </summary>
            public int nextIndex;
            public List<Mutation> mutations = new List<Mutation>();
        }

        public const string MUTATION_TYPE_DELTA = "delta";
        private const string PREFS_KEY = "evrario_mutation_history";
        /// <summary>
        /// The object types the server is asked to return; RefreshBankAndInventory reads the Bank
        /// and Inventory objects from that answer.
        /// </summary>
        private static readonly string[] RETURNED_OBJECT_TYPES = new string[] { PartialOnlineData.BANK_OBJECT, PartialOnlineData.INVENTORY_OBJECT };

        private History m_history = new History();
        /// <summary>
        /// Only one send runs at a time. Changes added while it runs wait in the list and go out
        /// when the success callback sends again.
        /// </summary>
        private bool m_sending = false;

        protected override void Init()
        {
            string saved = PlayerPrefs.GetString(PREFS_KEY, string.Empty);
            if (!string.IsNullOrEmpty(saved))
            {
                // Replaces the whole history, nextIndex included, so numbering continues from the
                // saved value.
                m_history = JsonUtility.FromJson<History>(saved);
            }
            // Sends whatever was still unconfirmed when the game last stopped.
            SendMutations();
        }

        public int GetBankMutation(string currencyCode)
        {
            // Sum of the pending deltas for the currency: +50 and -20 unconfirmed give 30. It is 0
            // when nothing is pending.
            return GetMutation(MutationObjectType.BANK, currencyCode);
        }

        public int GetInventoryMutation(string code)
        {
            return GetMutation(MutationObjectType.INVENTORY, code);
        }

        public void DoBankTransaction(string currencyCode, int amount, string description)
        {
            AddMutation(MutationObjectType.BANK, currencyCode, amount, description);
        }

        public void DoInventoryTransaction(string code, int amount)
        {
            AddMutation(MutationObjectType.INVENTORY, code, amount, string.Empty);
        }

        // Hands the server's Bank and Inventory in the answer to their managers.
        public void RefreshBankAndInventory(ResponseObjectHandler objHandler)
        {
            Market.BankManager.Instance.GetBankSuccess(new ResponseObjectHandler(objHandler.FindObjects(typeof(Bank).Name)));
            Market.InventoryItemManager.Instance.InventorySuccess(new ResponseObjectHandler(objHandler.FindObjects(typeof(Inventory).Name)));
        }

        private int GetMutation(MutationObjectType objectType, string key)
        {
            int total = 0;
            foreach (Mutation mutation in m_history.mutations)
            {
                if (mutation.objectType == objectType && mutation.objectKey == key)
                {
                    total += mutation.amount;
                }
            }
            return total;
        }

        private void AddMutation(MutationObjectType objectType, string key, int amount, string description)
        {
            Mutation mutation = new Mutation();
            // Post-increment, so the first change gets 0 and nextIndex becomes 1.
            mutation.mutationIndex = m_history.nextIndex++;
            mutation.type = MUTATION_TYPE_DELTA;
            mutation.amount = amount;
            mutation.description = description;
            mutation.objectType = objectType;
            mutation.objectKey = key;
            m_history.mutations.Add(mutation);
            // Stored before sending, so the change is still kept for the next start if the request
            // never completes.
            Save();

            SendMutations();
        }

        private void SendMutations()
        {
            // Returns early when a request is in flight or nothing is pending.
            if (m_sending || m_history.mutations.Count == 0)
            {
                return;
            }

            m_sending = true;
            // A copy, so on success only the changes in this request are removed, and changes
            // added meanwhile stay pending.
            List<Mutation> sent = new List<Mutation>(m_history.mutations);
            PartialOnlineData.PartialOnlineDataOptions options = new PartialOnlineData.PartialOnlineDataOptions(sent, RETURNED_OBJECT_TYPES);
            options.requestGroupId = GetRequestGroup();
            PartialOnlineData.SendPartialOnlineData(options,
                (System.Collections.Hashtable error) =>
                {
                    // Kept; sent again with the next change or at the next start.
                    m_sending = false;
                },
                (ResponseObjectHandler objHandler) =>
                {
                    m_sending = false;
                    foreach (Mutation mutation in sent)
                    {
                        // Mutation does not override Equals, so Remove matches by reference and
                        // drops exactly the objects that were sent.
                        m_history.mutations.Remove(mutation);
                    }
                    Save();
                    // Runs after the confirmed changes are dropped, so the managers never add a
                    // confirmed delta on top of a server balance that already contains it.
                    RefreshBankAndInventory(objHandler);
                    // Sends any changes that were added while this request was running.
                    SendMutations();
                });
        }

        private void Save()
        {
            // The whole history is written as one JSON string and then flushed with
            // PlayerPrefs.Save.
            PlayerPrefs.SetString(PREFS_KEY, JsonUtility.ToJson(m_history));
            PlayerPrefs.Save();
        }
    }
}
