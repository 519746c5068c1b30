// Stand-in for Unity IAP UnityPurchasing: the store initializes with the catalog at once and answers unpaid (every purchase is declined) unless a test approves the next one.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		private static bool approveNextPurchase;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.products.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			var store = new StandInStore(listener, builder.products);
			listener.OnInitialized(store, store);
		}

		// For tests only: the next InitiatePurchase is paid, gets a receipt and goes to ProcessPurchase.
		public static void ApproveNextPurchaseForTest()
		{
			approveNextPurchase = true;
		}

		internal static bool TakeApproval()
		{
			bool approved = approveNextPurchase;
			approveNextPurchase = false;
			return approved;
		}
	}

	internal class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions, IMicrosoftExtensions, ISamsungAppsExtensions, IMoolahExtension
	{
		// Receipts this store handed out; the receipt validator accepts these and nothing else.
		internal static readonly HashSet<string> issuedReceipts = new HashSet<string>();
		private static int transactionCount;

		private readonly IStoreListener listener;

		public ProductCollection products { get; private set; }

		public StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
		{
			this.listener = listener;
			var list = new Product[definitions.Count];
			for (int i = 0; i < list.Length; i++)
			{
				ProductDefinition d = definitions[i];
				list[i] = new Product(d, new ProductMetadata("$0.01", d.id, d.id));
			}
			products = new ProductCollection(list);
		}

		public void InitiatePurchase(string productId)
		{
			Product product = products.WithID(productId);
			if (product == null || !product.availableToPurchase)
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
				return;
			}
			if (!UnityPurchasing.TakeApproval())
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				return;
			}

			product.transactionID = "standin." + (++transactionCount);
			product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + productId + "\"}";
			issuedReceipts.Add(product.receipt);
			listener.ProcessPurchase(new PurchaseEventArgs(product));
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return (T)(object)this;
		}

		// Nothing was ever paid, so a restore succeeds with nothing to restore.
		void IAppleExtensions.RestoreTransactions(Action<bool> callback) { callback(true); }
		void IMicrosoftExtensions.RestoreTransactions() { }
		void ISamsungAppsExtensions.RestoreTransactions(Action<bool> callback) { callback(true); }
		void IMoolahExtension.RestoreTransactionID(Action<RestoreTransactionIDState> result) { result(RestoreTransactionIDState.RestoreSucceed); }
	}
}
