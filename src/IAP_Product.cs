/*
 * Describes one store product as an asset and answers catalog and ownership questions across all
 * such assets. Only availabilityInFreeToPlay decides behaviour. ForSale and Retired products go
 * into the purchasing catalog, Included ones count as owned and are granted by
 * PurchaseIncludedProducts, and NotAvailable ones are never owned. Ownership of the rest comes
 * from the global profile's product state.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAP_Product : ScriptableObjectResource<IAP_Product>
{
	private IAP_Product.Availability availability
	{
		get
		{
			return this.availabilityInFreeToPlay;
		}
	}

	public bool isOwned
	{
		get
		{
			// Included and NotAvailable answer without consulting the profile.
			if (this.availability == IAP_Product.Availability.Included || this.availability == IAP_Product.Availability.NotAvailable)
			{
				return this.availability == IAP_Product.Availability.Included;
			}
			ProfileGlobal.ProductState productState = ProfileGlobal.instance.GetProductState(this.id);
			return productState != null && productState.isOwned;
		}
	}

	public bool isAvailableToPurchase
	{
		get
		{
			// The store lookup uses the asset name, so the product must be in the store catalog
			// and marked ForSale here.
			Product product = IAP_Store.Instance.GetProduct(base.name);
			return product != null && product.availableToPurchase && this.availability == IAP_Product.Availability.ForSale;
		}
	}

	/// <summary>
	/// Consumables never count, since they are not held after use.
	/// </summary>
	public static IAP_Product[] GetOwnedProducts()
	{
		ListFast<IAP_Product> listFast = new ListFast<IAP_Product>(4);
		foreach (IAP_Product iap_Product in ScriptableObjectResource<IAP_Product>.resources)
		{
			if (iap_Product.type != IAP_Product.Type.Consumable && iap_Product.isOwned)
			{
				listFast.Add(iap_Product);
			}
		}
		return listFast.ToArray();
	}

	private bool shouldAddToCatalog
	{
		get
		{
			return this.availability == IAP_Product.Availability.ForSale || this.availability == IAP_Product.Availability.Retired;
		}
	}

	public static int totalAvailable
	{
		get
		{
			int num = 0;
			if (ScriptableObjectResource<IAP_Product>.resources != null)
			{
				foreach (IAP_Product iap_Product in ScriptableObjectResource<IAP_Product>.resources)
				{
					num += (iap_Product.shouldAddToCatalog ? 1 : 0);
				}
			}
			return num;
		}
	}

	public static void AddToCatalog(ConfigurationBuilder builder)
	{
		if (ScriptableObjectResource<IAP_Product>.resources != null)
		{
			foreach (IAP_Product iap_Product in ScriptableObjectResource<IAP_Product>.resources)
			{
				if (iap_Product.shouldAddToCatalog)
				{
					// The asset name is the store product id. The cast relies on Type listing
					// Consumable, NonConsumable and Subscription in the same order as Unity's
					// ProductType.
					builder.AddProduct(iap_Product.name, (ProductType)iap_Product.type);
				}
			}
		}
	}

	public static bool PurchaseIncludedProducts()
	{
		bool flag = false;
		foreach (IAP_Product iap_Product in ScriptableObjectResource<IAP_Product>.resources)
		{
			if (iap_Product.availability == IAP_Product.Availability.Included)
			{
				// True if at least one included product was newly recorded by the profile.
				flag |= ProfileGlobal.instance.PurchaseProduct(iap_Product, false);
			}
		}
		return flag;
	}

	[TermsPopup("")]
	[Tooltip("Max 55 characters")]
	public string localizedName;

	[TermsPopup("")]
	[Tooltip("Max 80 characters")]
	public string localizedDescription;

	public IAP_Product.Type type;

	public IAP_Product.Availability availabilityInPaidApp;

	public IAP_Product.Availability availabilityInFreeToPlay;

	[Header("PAYLOAD")]
	public AdPlacement[] disableAdPlacements;

	public string price = "1.99";

	public string currencyCode = "USD";

	public enum Availability
	{
		NotAvailable,
		ForSale,
		Included,
		Retired
	}

	public enum Type
	{
		Consumable,
		NonConsumable,
		Subscription
	}
}
