// Stand-in for Unity IAP, a billing service that is not rebuilt: the store answers unpaid, so a
// purchase fails, unless a test's own call approves the next one. It remembers the receipts.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing {

	public enum ProductType { NonConsumable }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason { PaymentDeclined }
	public enum InitializationFailureReason { PurchasingUnavailable }

	public interface IExtensionProvider { }

	public interface IStoreListener {
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public interface IStoreController {
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public class StandardPurchasingModule {
		public static StandardPurchasingModule Instance(){
			return new StandardPurchasingModule ();
		}
	}

	public class ConfigurationBuilder {
		internal List<Product> products = new List<Product> ();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module){
			return new ConfigurationBuilder ();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type){
			products.Add (new Product { definition = new ProductDefinition { id = id, storeSpecificId = id } });
			return this;
		}
	}

	public class ProductDefinition {
		public string id, storeSpecificId;
	}

	public class Product {
		public ProductDefinition definition;
		/// <summary>
		/// Always true here, whereas the real store reports whether the product can be bought.
		/// </summary>
		public bool availableToPurchase { get{ return true; } }
		public bool hasReceipt { get{ return UnityPurchasing.receipts.Contains (definition.id); } }
	}

	public class ProductCollection {
		internal List<Product> all;

		public Product WithID(string id){
			return all.FirstOrDefault (p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs {
		public Product purchasedProduct;
	}

	public static class UnityPurchasing {
		internal static HashSet<string> receipts = new HashSet<string> ();
		static bool approveNext;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder){
			var store = new Store { listener = listener, products = new ProductCollection { all = builder.products } };
			// The listener gets OnInitialized before Initialize returns, while Unity IAP calls
			// back later, once the store answers.
			listener.OnInitialized (store, store);
		}

		// for the tests only: the store lets the next purchase through
		public static void ApproveNextPurchase(){
			approveNext = true;
		}

		// for the tests only: a new player, with no receipts
		public static void Reset(){
			approveNext = false;
			receipts.Clear ();
		}

		class Store : IStoreController, IExtensionProvider {
			public IStoreListener listener;
			public ProductCollection products { get; set; }

			/// <summary>
			/// No store screen opens here: unless ApproveNextPurchase was called, OnPurchaseFailed
			/// comes at once, and each approval covers one purchase only.
			/// </summary>
			public void InitiatePurchase(Product product){
				if (!approveNext) {
					listener.OnPurchaseFailed (product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				approveNext = false;
				receipts.Add (product.definition.id);
				listener.ProcessPurchase (new PurchaseEventArgs { purchasedProduct = product });
			}
		}
	}
}
