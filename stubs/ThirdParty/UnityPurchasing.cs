// Stand-in for Unity IAP (namespace UnityEngine.Purchasing): the store listener and controller,
// the configuration builder, products with their definitions and metadata, and the Apple restore
// extension. Initialising lists every asked product as available at once (0.99 USD). Every purchase
// answers unpaid (OnPurchaseFailed with UserCancelled); only test code may set
// UnityPurchasing.TestPaymentsSucceed, which makes a purchase call ProcessPurchase with a receipt.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Unity IAP also has Subscription, which this stub lacks.
	/// </summary>
	public enum ProductType
	{
		Consumable,
		NonConsumable
	}

	/// <summary>
	/// Unity IAP also has Pending; this stub does not read ProcessPurchase's result at all.
	/// </summary>
	public enum PurchaseProcessingResult
	{
		Complete
	}

	/// <summary>
	/// Empty here, while Unity IAP lists reasons such as PurchasingUnavailable; this stub never
	/// reports an initialisation failure.
	/// </summary>
	public enum InitializationFailureReason
	{
	}

	public enum PurchaseFailureReason
	{
		ProductUnavailable,
		UserCancelled
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public ProductType type { get; private set; }

		public ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; private set; }
		public string isoCurrencyCode { get; private set; }
		public decimal localizedPrice { get; private set; }

		public ProductMetadata(string priceString, string currencyCode, decimal localizedPrice)
		{
			localizedPriceString = priceString;
			isoCurrencyCode = currencyCode;
			this.localizedPrice = localizedPrice;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }

		internal Product(ProductDefinition definition, ProductMetadata metadata, bool availableToPurchase)
		{
			this.definition = definition;
			this.metadata = metadata;
			this.availableToPurchase = availableToPurchase;
		}
	}

	public class ProductCollection
	{
		private Product[] m_products;

		internal ProductCollection(Product[] products)
		{
			m_products = products;
		}

		public Product[] all
		{
			get
			{
				return m_products;
			}
		}

		public Product WithID(string id)
		{
			foreach (Product product in m_products)
			{
				if (product.definition.id == id)
				{
					return product;
				}
			}
			return null;
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product product)
		{
			purchasedProduct = product;
		}
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
		void FetchAdditionalProducts(HashSet<ProductDefinition> additionalProducts, Action successCallback, Action<InitializationFailureReason> failCallback);
	}

	public interface IStoreExtension
	{
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IPurchasingModule
	{
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		private static StandardPurchasingModule s_instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance()
		{
			return s_instance;
		}
	}

	public class ConfigurationBuilder
	{
		internal List<ProductDefinition> m_products = new List<ProductDefinition>();

		/// <summary>
		/// The module argument is ignored in this stub.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			m_products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// FOR TESTS ONLY. False (the default): every purchase fails as unpaid. True: a purchase
		/// succeeds and ProcessPurchase gets a receipt. Game code must never set it.
		/// </summary>
		public static bool TestPaymentsSucceed = false;

		private const string PRICE_STRING = "$0.99";
		private const string CURRENCY_CODE = "USD";
		private const decimal PRICE = 0.99m;

		/// <summary>
		/// Unity IAP initialises asynchronously and may call OnInitializeFailed; here OnInitialized
		/// runs before this method returns.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			StandInStore store = new StandInStore(listener);
			store.AddProducts(builder.m_products);
			listener.OnInitialized(store, store);
		}

		internal static Product CreateAvailableProduct(ProductDefinition definition)
		{
			return new Product(definition, new ProductMetadata(PRICE_STRING, CURRENCY_CODE, PRICE), true);
		}
	}

	/// <summary>
	/// The stand-in store: controller, extension provider and Apple extensions in one.
	/// </summary>
	internal class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
	{
		private static int s_transactionCount = 0;

		private IStoreListener m_listener;
		private ProductCollection m_products = new ProductCollection(new Product[0]);

		public StandInStore(IStoreListener listener)
		{
			m_listener = listener;
		}

		internal void AddProducts(IEnumerable<ProductDefinition> definitions)
		{
			List<Product> products = new List<Product>(m_products.all);
			foreach (ProductDefinition definition in definitions)
			{
				if (!products.Exists(delegate(Product product) { return product.definition.id == definition.id; }))
				{
					products.Add(UnityPurchasing.CreateAvailableProduct(definition));
				}
			}
			m_products = new ProductCollection(products.ToArray());
		}

		/// <summary>
		/// Unlike Unity IAP, the products are added at once, successCallback runs before returning
		/// and failCallback is never called.
		/// </summary>
		public void FetchAdditionalProducts(HashSet<ProductDefinition> additionalProducts, Action successCallback, Action<InitializationFailureReason> failCallback)
		{
			AddProducts(additionalProducts);
			if (successCallback != null)
			{
				successCallback();
			}
		}

		public ProductCollection products
		{
			get
			{
				return m_products;
			}
		}

		public void InitiatePurchase(string productId)
		{
			Product product = m_products.WithID(productId);
			if (product == null || !product.availableToPurchase)
			{
				m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
				return;
			}

			if (!UnityPurchasing.TestPaymentsSucceed)
			{
				m_listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
				return;
			}

			s_transactionCount++;
			string transactionID = "fake-" + s_transactionCount + "-" + productId;
			Hashtable receipt = new Hashtable();
			receipt["Store"] = "fake";
			receipt["TransactionID"] = transactionID;
			receipt["Payload"] = "fake-payload-" + transactionID;
			product.transactionID = transactionID;
			product.receipt = JSON.JsonEncode(receipt);
			m_listener.ProcessPurchase(new PurchaseEventArgs(product));
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return (T)(object)this;
		}

		/// <summary>
		/// Reports success at once and replays nothing through ProcessPurchase, whereas Unity IAP
		/// on Apple stores passes restored purchases to ProcessPurchase.
		/// </summary>
		public void RestoreTransactions(Action<bool> callback)
		{
			if (callback != null)
			{
				callback(true);
			}
		}
	}
}
