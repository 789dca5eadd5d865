/*
 * Sends an app-store purchase to the server, which grants the product and answers Purchase hits.
 * The bank and inventory managers take the new balances (from the answer, or fetched again)
 * before the caller's success callback runs.
 */
using System.Collections;

namespace KangaRequests
{
    public static class Economy
    {
        /// <summary>
        /// Holds the purchase fields until UpdateArgs writes them into the request's args.
        /// </summary>
        public class AppStorePurchaseOptions : BaseOptions
        {
            private string m_productDefinitionID;
            private string m_payload;
            private bool m_restore;
            private string m_localisedPrice;
            private string m_currencyCode;
            private string m_unityTransactionID;

            public AppStorePurchaseOptions(string productDefinitionID, string payload, bool restore, string localisedPrice, string currencyCode, string unityTransactionID)
            {
                m_productDefinitionID = productDefinitionID;
                m_payload = payload;
                m_restore = restore;
                m_localisedPrice = localisedPrice;
                m_currencyCode = currencyCode;
                m_unityTransactionID = unityTransactionID;
            }

            /// <summary>
            /// Adds six keys. Hashtable.Add throws when a key already exists, so this runs once per
            /// args table.
            /// </summary>
            public override void UpdateArgs(Hashtable args)
            {
                base.UpdateArgs(args);
                args.Add("product_definition_id", m_productDefinitionID);
                args.Add("payload", m_payload);
                args.Add("restore", m_restore);
                args.Add("localised_price", m_localisedPrice);
                args.Add("currency_code", m_currencyCode);
                args.Add("unity_transaction_id", m_unityTransactionID);
            }
        }

        /// <summary>
        /// A POST to economy with action app-store-purchase. It passes no cache callback, so only a
        /// live answer counts.
        /// </summary>
        public static void RequestAppStorePurchase(AppStorePurchaseOptions options, System.Action<Hashtable> errorCallback,
                                                System.Action<Evrario.ResponseObjectHandler> successCallback)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "POST";
            request.endpoint = "economy";
            request.action = "app-store-purchase";

            options.UpdateArgs(request.requestData.args);
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, options.requestGroupId, errorCallback,
                (Evrario.ResponseObjectHandler objHandler) =>
                {
                    // On error, only errorCallback runs, and the bank and inventory are not
                    // refreshed.
                    Core.Utils.MonoSingleton<Evrario.MutationHistoryManager>.Instance.RefreshBankAndInventory(objHandler);
                    // The caller may pass a null successCallback.
                    if (successCallback != null)
                    {
                        successCallback(objHandler);
                    }
                }, null, options.cacheTimeOut, null);
        }
    }
}
