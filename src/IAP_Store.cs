/*
 * Wraps Unity IAP in one lazily created store object that is also its own IStoreListener. The
 * first read of Instance creates it and, when the IAP_Product catalog is not empty, hands a
 * ConfigurationBuilder to IAP_Product.AddToCatalog and starts UnityPurchasing.Initialize. The
 * controller and extensions arrive later, in OnInitialized. Callers register IPurchaseListener
 * objects that receive initialization, purchase and failure callbacks, and the store is told a
 * purchase is Complete only once a listener accepts it. Receipts are checked with
 * CrossPlatformValidator when processing a purchase and when logging owned non-consumables, and
 * Restore dispatches to the extension for the current platform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class IAP_Store : IStoreListener
{
	/// <summary>
	/// Callbacks fanned out to the registered listeners. OnPurchase returns true when the listener
	/// has handled the product, and ProcessPurchase ORs these results to choose between Complete
	/// and Pending.
	/// </summary>
	public interface IPurchaseListener
	{
		void OnStoreInitialized();
		bool OnPurchase(Product iap);
		void OnPurchaseFailed(Product iap, PurchaseFailureReason reason);
	}

	private static IAP_Store instance;
	/// <summary>
	/// Set once UnityPurchasing.Initialize has been called, so CreateInstance does not start a
	/// second initialization. It stays false when the catalog is empty.
	/// </summary>
	private static bool unityPurchasingInitialized;

	/// <summary>
	/// Null until OnInitialized runs. GetProduct, InitiatePurchase and GetPurchasesLog check it
	/// before touching the store.
	/// </summary>
	protected IStoreController controller;
	protected IExtensionProvider extensions;

	protected List<IPurchaseListener> activeListeners = new List<IPurchaseListener>();

	/// <summary>
	/// True only after the store has delivered a controller through OnInitialized, not merely after
	/// Initialize was called.
	/// </summary>
	public static bool isInitialized { get { return instance != null && instance.controller != null; } }

	private static void InitializePurchasing()
	{
		// With no products there is nothing to sell, so initialization is skipped. isInitialized
		// then never turns true, and purchases fail as PurchasingUnavailable.
		if (IAP_Product.totalAvailable == 0)
		{
			return;
		}

		StandardPurchasingModule module = StandardPurchasingModule.Instance();
		module.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;

		ConfigurationBuilder builder = ConfigurationBuilder.Instance(module);
		IAP_Product.AddToCatalog(builder);

		// instance must already be assigned here, as CreateInstance does, because it is the
		// listener that receives OnInitialized.
		UnityPurchasing.Initialize(instance, builder);
		unityPurchasingInitialized = true;
	}

	public static IAP_Store Instance
	{
		get
		{
			if (instance == null)
			{
				CreateInstance();
			}
			return instance;
		}
	}

	private static void CreateInstance()
	{
		// Assigned before InitializePurchasing so the Initialize call gets a non-null listener.
		instance = new IAP_Store();
		if (!unityPurchasingInitialized)
		{
			InitializePurchasing();
		}
	}

	public IStoreController StoreController { get { return controller; } }
	public IExtensionProvider ExtensionProvider { get { return extensions; } }

	public AppStore identity
	{
		get
		{
			return StandardPurchasingModule.Instance().appStore;
		}
	}

	public Product GetProduct(string productID)
	{
		// Returns null instead of throwing while the store is not ready or the id is empty.
		if (controller == null || controller.products == null || string.IsNullOrEmpty(productID))
		{
			return null;
		}
		return controller.products.WithID(productID);
	}

	public IAP_Product GetProductAsset(Product product)
	{
		// Maps a store Product back to its IAP_Product asset through the definition id. product
		// must not be null.
		return ScriptableObjectResource<IAP_Product>.GetById(product.definition.id);
	}

	public void AddListener(IPurchaseListener listener)
	{
		activeListeners.Add(listener);
		// A listener that registers after initialization gets OnStoreInitialized at once, so it
		// sees the event whenever it registers.
		if (isInitialized)
		{
			listener.OnStoreInitialized();
		}
	}

	public void RemoveListener(IPurchaseListener listener)
	{
		activeListeners.Remove(listener);
	}

	public void InitiatePurchase(IAP_Product product)
	{
		if (controller == null)
		{
			// No controller means the store cannot be asked. Each listener is told the purchase
			// failed, with a null product and PurchasingUnavailable.
			foreach (IPurchaseListener listener in activeListeners)
			{
				listener.OnPurchaseFailed(null, PurchaseFailureReason.PurchasingUnavailable);
			}
			return;
		}

		// The outcome arrives later through ProcessPurchase or OnPurchaseFailed.
		controller.InitiatePurchase(product.id);
	}

	// ==========================================================================

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		// Stored before notifying listeners, so GetProduct already works inside their
		// OnStoreInitialized.
		this.controller = controller;
		this.extensions = extensions;
		foreach (IPurchaseListener listener in activeListeners)
		{
			listener.OnStoreInitialized();
		}
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		// product purchased successfully
		// we can now grant access to content, e.g. enable full game version

		// https://docs.unity3d.com/Manual/UnityIAPValidatingReceipts.html
		var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
		// A receipt that fails validation is reported Complete, so the store closes the
		// transaction and no listener hears of it.
		try
		{
			// On Google Play, result has a single product ID.    
			// On Apple stores, receipts contain multiple products. 
			IPurchaseReceipt[] result = validator.Validate(e.purchasedProduct.receipt);
		}
		catch (Exception)
		{
			// receipt validation failed
			return PurchaseProcessingResult.Complete;
		}

		// Every listener is called, because |= does not short-circuit. Walking from the end lets a
		// listener remove itself during its callback without skipping another. If none returns
		// true, Pending keeps the transaction open so the store delivers it again on a later
		// initialization.
		bool processed = false;
		for (int i = activeListeners.Count - 1; i >= 0; i--)
		{
			processed |= activeListeners[i].OnPurchase(e.purchasedProduct);
		}
		return processed ? PurchaseProcessingResult.Complete : PurchaseProcessingResult.Pending;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		// Reverse order for the same reason as in ProcessPurchase: listeners may remove themselves
		// while being notified.
		for (int i = activeListeners.Count - 1; i >= 0; i--)
		{
			activeListeners[i].OnPurchaseFailed(product, reason);
		}
	}

	public List<string> GetPurchasesLog()
	{
		// One "id: transactionID" line per validated receipt entry. The list is empty while the
		// store is not ready.
		var log = new List<string>();

		if (controller == null || controller.products == null)
		{
			return log;
		}

		var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
		foreach (var product in controller.products.all)
		{
			// Consumables and products without a receipt are never logged.
			if (!product.hasReceipt || product.definition.type == ProductType.Consumable)
			{
				continue;
			}

			try
			{
				var result = validator.Validate(product.receipt);
				// A receipt can yield several entries, and each gets its own line. Google entries
				// whose state is not Purchased are dropped.
				foreach (var productReceipt in result)
				{
					GooglePlayReceipt googleReceipt = productReceipt as GooglePlayReceipt;
					if (googleReceipt != null && googleReceipt.purchaseState != GooglePurchaseState.Purchased)
					{
						continue;
					}
					log.Add(product.definition.id + ": " + productReceipt.transactionID);
				}
			}
			catch (Exception)
			{
				// receipt validation failed
				// nothing wrong, it happens for wrong receipt formats (e.x. consumables, editor IAP)
			}
		}
		return log;
	}

	// ==========================================================================

	public bool isRestoreSupported
	{
		get
		{
			// Mirrors the branches of Restore: Windows Store players, macOS, iOS and tvOS, plus
			// Android only on Samsung Apps or CloudMoolah.
			switch (Application.platform)
			{
				case RuntimePlatform.WSAPlayerARM:
				case RuntimePlatform.WSAPlayerX64:
				case RuntimePlatform.WSAPlayerX86:
				case RuntimePlatform.OSXPlayer:
				case RuntimePlatform.IPhonePlayer:
				case RuntimePlatform.tvOS:
					return true;
				case RuntimePlatform.Android:
					AppStore appStore = StandardPurchasingModule.Instance().appStore;
					return (appStore == AppStore.SamsungApps || appStore == AppStore.CloudMoolah);
				default:
					return false;
			}
		}
	}

	/// <summary>
	/// Requires an initialized store, because the extensions come from OnInitialized. onComplete is
	/// called exactly once on every branch.
	/// </summary>
	public void Restore(Action<bool> onComplete)
	{
		if (Application.platform == RuntimePlatform.WSAPlayerARM ||
			Application.platform == RuntimePlatform.WSAPlayerX64 ||
			Application.platform == RuntimePlatform.WSAPlayerX86)
		{
			// Windows Store uses non-consumable items (maybe entitlements in the future)
			Instance.ExtensionProvider.GetExtension<IMicrosoftExtensions>().RestoreTransactions();
			// The Windows restore call takes no callback, so success is reported at once without
			// waiting for the result.
			onComplete(true);
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer ||
				 Application.platform == RuntimePlatform.OSXPlayer ||
				 Application.platform == RuntimePlatform.tvOS)
		{
			// Mac & iOS uses non-consumable items (maybe entitlements in the future)
			Instance.ExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions(onComplete);
		}
		else if (Application.platform == RuntimePlatform.Android &&
				StandardPurchasingModule.Instance().appStore == AppStore.SamsungApps)
		{
			// Samsung Apps store uses non-consumable items (maybe entitlements in the future)
			Instance.ExtensionProvider.GetExtension<ISamsungAppsExtensions>().RestoreTransactions(onComplete);
		}
		else if (Application.platform == RuntimePlatform.Android &&
				StandardPurchasingModule.Instance().appStore == AppStore.CloudMoolah)
		{
			Instance.ExtensionProvider.GetExtension<IMoolahExtension>().RestoreTransactionID(result =>
			{
				// Counts as success unless the state is RestoreFailed or NotKnown.
				onComplete(result != RestoreTransactionIDState.RestoreFailed && result != RestoreTransactionIDState.NotKnown);
			});
		}
		else
		{
			// No restore on other platforms, matching isRestoreSupported returning false.
			onComplete(false);
		}
	}
}
