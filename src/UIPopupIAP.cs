using TMPro;
using I2.Loc;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The purchase offer for one product. Its buy button is an IAP_Button, which starts the purchase
/// through IAP_Store; IAP_Fulfillment grants the product and shows the result.
/// </summary>
[DisallowMultipleComponent]
public class UIPopupIAP : MonoBehaviour
{
	public IAP_Product product;
	public IAP_Button buttonBuy;
	public TextMeshProUGUI textTitle;
	public TextMeshProUGUI textDescription;
	public TextMeshProUGUI textPrice;
	public UIFader fader;

	void Awake()
	{
		// Set before the button's Start, which reads its product.
		if (buttonBuy)
		{
			buttonBuy.product = product;
			buttonBuy.onPurchaseComplete.AddListener(OnPurchaseComplete);
		}
		if (fader == null)
		{
			fader = GetComponentInParent<UIFader>();
		}
	}

	void OnEnable()
	{
		if (product == null)
		{
			return;
		}
		if (textTitle) textTitle.text = LocalizationManager.GetTranslation(product.localizedName) ?? product.localizedName;
		if (textDescription) textDescription.text = LocalizationManager.GetTranslation(product.localizedDescription) ?? product.localizedDescription;
		if (textPrice)
		{
			// The store's price once it knows the product, the catalog's otherwise.
			Product iap = IAP_Store.Instance.GetProduct(product.id);
			textPrice.text = iap != null ? iap.metadata.localizedPriceString : product.price + " " + product.currencyCode;
		}
	}

	public void OnButtonClose()
	{
		if (fader)
		{
			fader.fadeOut();
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	void OnPurchaseComplete(Product iap)
	{
		OnButtonClose();
	}
}
