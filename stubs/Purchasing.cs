// Stand-in for Unity IAP (UnityEngine.Purchasing), written from what src/IAPManager.cs and src/GuildScene.cs call: every purchase answers unpaid unless a test calls TestStore.PayNextPurchase().
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ProductUnavailable,
		PaymentDeclined,
		UserCancelled,
		Unknown,
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending,
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string localizedPriceString)
		{
			this.localizedPriceString = localizedPriceString;
		}

		public string localizedPriceString { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
	}

	public class ProductCollection
	{
		internal readonly List<Product> all = new List<Product>();

		public Product WithID(string id)
		{
			foreach (Product p in all) if (p.definition.id == id) return p;
			return null;
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition(id, id, type));
			return this;
		}
	}

	public interface IExtensionProvider { }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public static class UnityPurchasing
	{
		// The store is ready at once with the builder's products; purchases paid and not yet confirmed
		// are handed to the listener again, as after a restart.
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			TestStore.Controller controller = new TestStore.Controller(listener);
			foreach (ProductDefinition d in builder.products)
			{
				// Every product gets the same price string, whereas a real store supplies each
				// product's own localized price.
				controller.products.all.Add(new Product(d, new ProductMetadata(TestStore.localizedPriceString)));
			}
			listener.OnInitialized(controller, controller);
			foreach (string id in TestStore.pending.ToArray())
			{
				Product p = controller.products.WithID(id);
				if (p != null) controller.process(p);
			}
		}
	}

	// The store behind the stand-in, with the hooks that a test may call.
	public static class TestStore
	{
		internal const string localizedPriceString = "¥120";

		static bool payNext;
		internal static readonly List<string> pending = new List<string>();
		static readonly List<string> confirmed = new List<string>();

		// Test hook: why an unpaid purchase fails.
		public static PurchaseFailureReason failureReason = PurchaseFailureReason.PaymentDeclined;

		// Test hook: the next purchase (one only) is paid.
		public static void PayNextPurchase() { payNext = true; }

		// Test hook: product ids paid and not yet confirmed (ConfirmPendingPurchase), oldest first.
		public static IList<string> Pending { get { return pending.AsReadOnly(); } }

		// Test hook: product ids whose purchase was confirmed, oldest first.
		public static IList<string> Confirmed { get { return confirmed.AsReadOnly(); } }

		// Test hook: forgets every purchase and restores the defaults.
		public static void Reset()
		{
			payNext = false;
			pending.Clear();
			confirmed.Clear();
			failureReason = PurchaseFailureReason.PaymentDeclined;
		}

		internal class Controller : IStoreController, IExtensionProvider
		{
			readonly IStoreListener listener;
			readonly ProductCollection collection = new ProductCollection();

			public Controller(IStoreListener listener) { this.listener = listener; }

			public ProductCollection products { get { return collection; } }

			public void InitiatePurchase(Product product)
			{
				if (product == null || collection.WithID(product.definition.id) == null)
				{
					listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
					return;
				}
				// The listener's OnPurchaseFailed or ProcessPurchase runs before InitiatePurchase
				// returns; in Unity IAP the outcome arrives later, after the store's own dialog.
				if (!payNext)
				{
					Debug.Log("Purchase of " + product.definition.id + " unpaid: " + failureReason);
					listener.OnPurchaseFailed(product, failureReason);
					return;
				}
				payNext = false;
				pending.Add(product.definition.id);
				process(product);
			}

			internal void process(Product product)
			{
				if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
				{
					ConfirmPendingPurchase(product);
				}
			}

			public void ConfirmPendingPurchase(Product product)
			{
				if (product != null && pending.Remove(product.definition.id))
				{
					confirmed.Add(product.definition.id);
				}
			}
		}
	}
}
