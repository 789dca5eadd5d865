/*
 * Sends an app store purchase receipt to the economy service and reports the result to an
 * IDelegate owner. PurchaseAppStoreProduct takes the payload out of the JSON receipt, builds
 * purchase options and passes two private callbacks. Those callbacks forward success with the
 * response handler, or a plain failure, to the delegate set at construction.
 */
using UnityEngine;
using System.Collections;
using KangaRequests;

using Core.Debugging;
using Core.Utils;


namespace KangaServer
{
	public class PurchaseServer : BaseServer
	{
		public interface IDelegate
		{
			void PurchaseSuccess( Evrario.ResponseObjectHandler objHandler );
			void PurchaseFail();

		}

		IDelegate m_delegate;

		public PurchaseServer ( IDelegate myDelegate ) : base ( myDelegate as RequestBaseBehaviour )
		{
			m_delegate = myDelegate;
		}

		public void PurchaseAppStoreProduct( string productDefinitionID, string receipt, bool restore, string localisedPrice, string currencyCode )
		{
			string payload = string.Empty;
			// This stays empty, because no transaction id is filled in before the options are
			// built.
			string unityTransactionID = string.Empty;

			// The receipt is decoded from JSON into a table; if it decodes to null or has no
			// Payload key, payload stays an empty string.
			System.Collections.Hashtable receiptTable = (System.Collections.Hashtable)JSON.JsonDecode(receipt);
			if( receiptTable != null && receiptTable.ContainsKey("Payload") )
			{
				payload = (string)receiptTable["Payload"];
			}

			// Build request options
			Economy.AppStorePurchaseOptions purchaseOptions = new Economy.AppStorePurchaseOptions(productDefinitionID, payload, restore, localisedPrice, currencyCode, unityTransactionID);
			Economy.RequestAppStorePurchase( purchaseOptions, PurchaseAppStoreProductFailCallback, PurchaseAppStoreProductSuccessCallback);
			
		}

		// CALLBACKS
		private void PurchaseAppStoreProductSuccessCallback(Evrario.ResponseObjectHandler objHandler)
		{
			Debugger.Log( "PurchaseAppStoreProductSuccessCallback SUCCESS", Debugger.Severity.MESSAGE, 19 );

			m_delegate.PurchaseSuccess( objHandler );
		}

		private void PurchaseAppStoreProductFailCallback(Hashtable errorTable)
		{
			Debugger.Log( "PurchaseAppStoreProductFailCallback SUCCESS", Debugger.Severity.MESSAGE, 19 );
			
			m_delegate.PurchaseFail();
		}
	}
}
