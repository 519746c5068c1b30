/*
 * Listens to the store and handles purchase results. A full_game purchase is recorded in the
 * global profile and ends the current game. It then returns to the metaverse screen, rebuilds it
 * and shows a success popup, and closing that popup grants the one-time owner ticket bonus.
 * Failures other than user cancellation show an error popup naming the product and reason.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAP_Fulfillment : MonoBehaviour, IAP_Store.IPurchaseListener
{
	private void Awake()
	{
		IAP_Store.Instance.AddListener(this);
	}

	public void OnStoreInitialized()
	{
	}

	public bool OnPurchase(Product iap)
	{
		Debug.LogWarningFormat("IAP_Fulfillment: {0} purchased", new object[]
		{
			iap.definition.id
		});
		IAP_Product productAsset = IAP_Store.Instance.GetProductAsset(iap);
		// Only full_game with a known product asset is handled, and only then does this return
		// true.
		if (productAsset && iap.definition.id == "full_game")
		{
			ProfileGlobal.instance.PurchaseProduct(productAsset, true);
			LevelManager.EndGame(delegate()
			{
				UIScreenMetaverse instance = UIScreenMetaverse.instance;
				GameObject gameObject = instance.transform.parent.gameObject;
				gameObject.gameObject.SetActive(false);
				instance.screenManager.SwitchToScreen(gameObject);
				instance.RebuildAll(MapPart.All);
				UIPopupAlert uipopupAlert = this.popupMessageUI;
				string titleTerm = "Store/IAP/Success/Title";
				string msgTerm = "Store/IAP/Success/Body";
				Dictionary<string, string> replacements = new Dictionary<string, string>();
				replacements.Add("PRODUCT", productAsset.localizedName);
				uipopupAlert.SetText(titleTerm, msgTerm, replacements);
				this.popupMessageUI.Open(UIPopupAlert.Type.Success, delegate
				{
					// wasOwnerAwardGranted limits the bonus to once per profile, and the profile
					// is saved straight after setting it.
					if (!Profile.current.wasOwnerAwardGranted)
					{
						this.ticketCounter.ChangeValue(this.ticketsOwnerBonus, false, true);
						Profile.current.wasOwnerAwardGranted = true;
						Profile.current.Save(true);
					}
				});
			});
			return true;
		}
		return false;
	}

	public void OnPurchaseFailed(Product iap, PurchaseFailureReason reason)
	{
		Debug.LogWarningFormat("IAP_Fulfillment: {0} purchase FAILED: {1}", new object[]
		{
			iap.definition.id,
			reason.ToString()
		});
		// No popup when the popup is unset or the player cancelled.
		if (this.popupMessageUI && reason != PurchaseFailureReason.UserCancelled)
		{
			IAP_Product productAsset = IAP_Store.Instance.GetProductAsset(iap);
			UIPopupAlert uipopupAlert = this.popupMessageUI;
			string titleTerm = "Store/IAP/Error/Title";
			string msgTerm = "Store/IAP/Error/Body";
			Dictionary<string, string> replacements = new Dictionary<string, string>();
			replacements.Add("ERROR_CODE", reason.ToString());
			replacements.Add("PRODUCT", productAsset.localizedName);
			uipopupAlert.SetText(titleTerm, msgTerm, replacements);
			this.popupMessageUI.Open(UIPopupAlert.Type.Error, null);
		}
	}

	public UIPopupAlert popupMessageUI;

	public TicketCounter ticketCounter;

	/// <summary>
	/// Tickets added once, when the full-game success popup closes.
	/// </summary>
	public ObscuredInt ticketsOwnerBonus = 100;
}
