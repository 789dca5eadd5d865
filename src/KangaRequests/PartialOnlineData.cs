/*
 * Sends locally recorded currency and inventory mutations to the server in one POST.
 * PartialOnlineDataOptions turns each mutation into a hashtable under "queue", tags it as bank or
 * inventory, and can ask for certain object types back. SendPartialOnlineData queues the request
 * with cacheToDisk off.
 */
using EvrarioObjects;
using System.Collections;
using System.Collections.Generic;

namespace KangaRequests
{
    public class PartialOnlineData
    {
        /// <summary>
        /// Object-type tags sent with each mutation. Any objectType other than BANK is tagged as
        /// inventory.
        /// </summary>
        public const string BANK_OBJECT = "bank";
        public const string INVENTORY_OBJECT = "base_inventory";

        public class PartialOnlineDataOptions : BaseOptions
        {
            private List<Evrario.MutationHistoryManager.Mutation> m_data;
            private string[] m_returnedTypes;

            public PartialOnlineDataOptions(List<Evrario.MutationHistoryManager.Mutation> data, string[] returnedTypes = null)
            {
                m_data = data;
                m_returnedTypes = returnedTypes;
            }

            public override void UpdateArgs(Hashtable args)
            {
                base.UpdateArgs(args);

                // The array keeps list order, so mutation_index values go out in the order the
                // list holds them. An empty list sends an empty queue, and a null list throws.
                Hashtable[] mutations = new Hashtable[m_data.Count];

                for (int i = 0; i < m_data.Count; i++)
                {
                    Evrario.MutationHistoryManager.Mutation mutation = m_data[i];

                    Hashtable hash = new Hashtable();
                    hash.Add("mutation_index", mutation.mutationIndex);

                    Hashtable parametersHash = new Hashtable();
                    parametersHash.Add("type", mutation.type);
                    parametersHash.Add("amount", mutation.amount);
                    parametersHash.Add("description", mutation.description);

                    // Example: a BANK mutation with objectKey "gold" and amount 50 becomes
                    // object_type "bank", with parameters type, amount 50, description and
                    // currency_code "gold". The same key on any other object type becomes
                    // item_code under "base_inventory".
                    if (mutation.objectType == Evrario.MutationHistoryManager.MutationObjectType.BANK)
                    {
                        parametersHash.Add("currency_code", mutation.objectKey);
                        hash.Add("object_type", BANK_OBJECT);
                    }
                    else
                    {
                        parametersHash.Add("item_code", mutation.objectKey);
                        hash.Add("object_type", INVENTORY_OBJECT);
                    }

                    hash.Add("parameters", parametersHash);

                    mutations[i] = hash;
                }

                args.Add("queue", mutations);

                // returned_object_types is sent only when types were given.
                if (m_returnedTypes != null)
                {
                    args.Add("returned_object_types", m_returnedTypes);
                }

            }
        }

        public static void SendPartialOnlineData(PartialOnlineDataOptions requestOptions, System.Action<Hashtable> errorCallback,
                            System.Action<Evrario.ResponseObjectHandler> successCallback)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "POST";
            request.endpoint = "partial-online-data";
            request.cacheToDisk = false;

            requestOptions.UpdateArgs(request.requestData.args);
            string requestGroupId = requestOptions.requestGroupId;
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, requestGroupId, errorCallback, successCallback, null, requestOptions.cacheTimeOut, null);
        }
    }
}
