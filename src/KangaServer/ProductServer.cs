/*
 * Fetches product objects through a product request and passes the outcome to an owner that
 * implements IDelegate. GetProducts builds a cache filter and request options, then hands three
 * private callbacks to the request. Whichever callback fires forwards the response handler, or
 * just the failure, to the delegate stored at construction.
 */
using UnityEngine;
using System.Collections;

using Core.Debugging;
using Core.Utils;

namespace KangaServer
{
	public class ProductServer : BaseServer
	{
		public interface IDelegate
		{
			void GetProductsCacheSuccess( Evrario.ResponseObjectHandler objHandler );
			void GetProductsSuccess( Evrario.ResponseObjectHandler objHandler );
			void GetProductsFail();

		}

		IDelegate m_delegate;

		/// <summary>
		/// One object serves as both the delegate and, through the as cast, the base class's
		/// behaviour; if it is not a RequestBaseBehaviour, the base receives null.
		/// </summary>
		public ProductServer ( IDelegate myDelegate ) : base ( myDelegate as RequestBaseBehaviour )
		{
			m_delegate = myDelegate;
		}

		/// <summary>
		/// cacheTime defaults to 0 and is passed unchanged as the request's cache timeout.
		/// </summary>
		public void GetProducts( int cacheTime = 0 )
		{
			// only return product objects
			Evrario.CacheSearchCriteria searchCriteria = new Evrario.CacheSearchCriteria();
			// The cache search is limited to Product objects, so the cache callback only sees
			// products.
			searchCriteria.type = typeof(EvrarioObjects.Product);
			searchCriteria.includeInServerResponse = false;

			// send request for products
			KangaRequests.ProductRequests.GetProductsOptions getProductOptions = new KangaRequests.ProductRequests.GetProductsOptions();
			// Tags the request with this server's request group, which comes from the base class.
			getProductOptions.requestGroupId = GetRequestGroup();
			getProductOptions.cacheTimeOut = cacheTime;
			KangaRequests.ProductRequests.GetProducts(
				getProductOptions,
				searchCriteria,
				GetProductsFailCallback,
				GetProductsSuccessCallback,
				GetProductsCacheSuccessCallback );	
		}
		
		// CALLBACKS
		private void GetProductsCacheSuccessCallback(Evrario.ResponseObjectHandler objHandler)
		{
			Debugger.Log( "GetProductsCacheSuccessCallback", Debugger.Severity.MESSAGE, 19 );
			
			// call call the delegate with the response
			m_delegate.GetProductsCacheSuccess( objHandler );
		}

		private void GetProductsSuccessCallback(Evrario.ResponseObjectHandler objHandler)
		{
			Debugger.Log( "GetProductsSuccessCallback", Debugger.Severity.MESSAGE, 19 );

			// call call the delegate with the response
			m_delegate.GetProductsSuccess( objHandler );
		}
		
		private void GetProductsFailCallback(Hashtable errorTable)
		{
			Debugger.Log( "GetProductsFailCallback", Debugger.Severity.MESSAGE, 19 );
			
			m_delegate.GetProductsFail();
		}
	}
}
