/*
 * A UI button that either buys one configured product or asks the store to restore earlier
 * transactions. Purchase buttons register with the IAP_Store singleton while enabled and get its
 * callbacks. Store initialization refreshes the localized texts, and purchase results are filtered
 * by product id before reaching the inspector events. Restore buttons never register; the store
 * reports their result straight to a callback. The button type is checked in each of Start,
 * OnEnable and OnDisable, so changing it while the button is enabled would leave registration and
 * removal mismatched.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
[AddComponentMenu("Unity IAP/IAP Button")]
[HelpURL("https://docs.unity3d.com/Manual/UnityIAP.html")]
public class IAP_Button : MonoBehaviour, IAP_Store.IPurchaseListener
{
	private void Start()
	{
		Button btn = base.GetComponent<Button>();
		// Purchase buttons start a purchase on click.
		if (this.buttonType == IAP_Button.ButtonType.Purchase)
		{
			if (btn)
			{
				btn.onClick.AddListener(new UnityAction(this.PurchaseProduct));
			}
			if (this.product == null)
			{
				// A missing product only logs here; the click listener above is already added.
				Debug.LogError("IAP_Button product is empty");
			}
		}
		else if (this.buttonType == IAP_Button.ButtonType.Restore && btn)
		{
			// Restore buttons are hidden when the store reports restore is unsupported.
			if (!IAP_Store.Instance.isRestoreSupported)
			{
				// Deactivating also calls OnDisable, which does nothing for restore buttons, and
				// the return skips adding the click handler.
				base.gameObject.SetActive(false);
				return;
			}
			btn.onClick.AddListener(new UnityAction(this.OnRestoreClicked));
		}
	}

	private void OnEnable()
	{
		// Only purchase buttons listen, and only while enabled.
		if (this.buttonType == IAP_Button.ButtonType.Purchase)
		{
			IAP_Store.Instance.AddListener(this);
		}
	}

	private void OnDisable()
	{
		if (this.buttonType == IAP_Button.ButtonType.Purchase)
		{
			IAP_Store.Instance.RemoveListener(this);
		}
	}

	private void PurchaseProduct()
	{
		if (this.buttonType == IAP_Button.ButtonType.Purchase)
		{
			Debug.Log("IAP_Button.PurchaseProduct() with product: " + this.product.name);
			// The outcome arrives later through OnPurchase or OnPurchaseFailed, and only while
			// this button is enabled and registered.
			IAP_Store.Instance.InitiatePurchase(this.product);
		}
	}

	private void OnRestoreClicked()
	{
		// The store reports the outcome to OnTransactionsRestored, which only logs it.
		IAP_Store.Instance.Restore(new Action<bool>(this.OnTransactionsRestored));
	}

	private void OnTransactionsRestored(bool success)
	{
		Debug.Log("Transactions restored: " + success);
	}

	public void OnStoreInitialized()
	{
		// Store metadata is only looked up once the store reports it is initialized, so the texts
		// keep their inspector values until then.
		this.UpdateText();
	}

	public bool OnPurchase(Product iap)
	{
		// Purchases of other products return false without firing any event. Otherwise the result
		// is consumePurchase.
		if (iap.definition.id != this.product.id)
		{
			return false;
		}
		Debug.Log(string.Format("IAP_Button.ProcessPurchase({0})", iap.definition.id));
		this.onPurchaseComplete.Invoke(iap);
		// The listener fires before the flag is returned to IAP_Store.
		return this.consumePurchase;
	}

	public void OnPurchaseFailed(Product iap, PurchaseFailureReason reason)
	{
		// Failures of other products are ignored. A null product (the store not ready) reaches
		// every enabled purchase button.
		if (iap != null && iap.definition.id != this.product.id)
		{
			return;
		}
		Debug.Log(string.Format("IAP_Button.OnPurchaseFailed(Product {0}, PurchaseFailureReason {1})", iap, reason));
		this.onPurchaseFailed.Invoke(iap, reason);
	}

	private void UpdateText()
	{
		// Texts stay unchanged when the store has no product with this id. Each text field is
		// optional.
		Product product = IAP_Store.Instance.GetProduct(this.product.id);
		if (product != null)
		{
			if (this.titleText != null)
			{
				this.titleText.text = product.metadata.localizedTitle;
			}
			if (this.descriptionText != null)
			{
				this.descriptionText.text = product.metadata.localizedDescription;
			}
			if (this.priceText != null)
			{
				this.priceText.text = product.metadata.localizedPriceString;
			}
		}
	}

	/// <summary>
	/// Hidden in the inspector; Start logs an error when it is unset.
	/// </summary>
	[HideInInspector]
	public IAP_Product product;

	[Tooltip("The type of this button, can be either a purchase or a restore button")]
	public IAP_Button.ButtonType buttonType;

	[Tooltip("Event fired after a successful purchase of this product")]
	public IAP_Button.OnPurchaseCompletedEvent onPurchaseComplete;

	[Tooltip("Event fired after a failed purchase of this product")]
	public IAP_Button.OnPurchaseFailedEvent onPurchaseFailed;

	[Tooltip("[Optional] Displays the localized title from the app store")]
	public Text titleText;

	[Tooltip("[Optional] Displays the localized description from the app store")]
	public Text descriptionText;

	[Tooltip("[Optional] Displays the localized price from the app store")]
	public Text priceText;

	[Tooltip("Consume the product immediately after a successful purchase")]
	public bool consumePurchase = true;

	/// <summary>
	/// Purchase buttons listen to the store and buy on click; Restore buttons only restore on
	/// click.
	/// </summary>
	public enum ButtonType
	{
		Purchase,
		Restore
	}

	[Serializable]
	public class OnPurchaseCompletedEvent : UnityEvent<Product>
	{
	}

	[Serializable]
	public class OnPurchaseFailedEvent : UnityEvent<Product, PurchaseFailureReason>
	{
	}
}
