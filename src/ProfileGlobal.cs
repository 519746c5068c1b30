/*
 * Keeps device-wide settings and per-product offer and purchase times in one lazily created
 * instance, read from PlayerPrefs and ObscuredPrefs on first access through instance or
 * CreateInstance. Product states are stored as JSON objects joined by '|' under a single key. Load
 * also grants included products and reselects the last used profile by its stored ID, and saves
 * back when the stored version is below 2 or either of those steps reports a change.
 * PurchaseProduct, ShouldOffer and MarkOffered find or create a ProductState by id. Save writes
 * Profile.current.id, so a current profile must exist by then.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// Stores global, across-profiles data. We don't attach persisted data to the Settings class at the moment.
/// </summary>
public class ProfileGlobal
{
    private static ProfileGlobal _instance;
    private const int SAVE_VERSION = 2;

    public bool lowPowerMode;
    public bool enableVsync = true;
    public bool fullscreen = true;

    [Serializable]
    public class ProductState
    {
        public string id;
        public long offered;
        public long purchased;

        /// <summary>
        /// Times are kept as UTC ticks. A state that was never offered holds 0, which reads back as
        /// year 1, so any elapsed-days check against it passes.
        /// </summary>
        public DateTime dateOffered { get { return new DateTime(offered, DateTimeKind.Utc); } set { offered = value.ToUniversalTime().Ticks; } }
        public DateTime datePurchased { get { return new DateTime(purchased, DateTimeKind.Utc); } set { purchased = value.ToUniversalTime().Ticks; } }
        /// <summary>
        /// purchased stays 0 until datePurchased is assigned, and UtcNow ticks are always positive.
        /// </summary>
        public bool isOwned { get { return purchased > 0; } }

        internal ProductState(string id)
        {
            this.id = id;
        }
    }

    private ListFast<ProductState> productStates = new ListFast<ProductState>();

    private ProfileGlobal() { }
    public static ProfileGlobal instance {
        get {
            if (_instance == null)
                CreateInstance();
            return _instance;
        }
    }

    public static ProfileGlobal CreateInstance()
    {
        if (_instance == null)
        {
            _instance = new ProfileGlobal();
            _instance.Load();
        }
        return _instance;
    }

    private void Load()
    {
        /* First use on a platform */
        int ver = PlayerPrefs.GetInt("ProfileVersion", 1);
        // A missing key reads as 1, so a first run on a platform counts as outdated and ends in a
        // Save.
        bool updated = ver < 2;

        lowPowerMode = PlayerPrefs.GetInt("LowPowerMode", 0) != 0;
        productStates.Clear();

        // A malformed entry throws and ends the loop: states parsed before it are kept and the
        // remaining entries are skipped.
        try
        {
            string purchases = ObscuredPrefs.GetString("Prost", string.Empty);
            if (!string.IsNullOrEmpty(purchases))
            {
                string[] strings = purchases.Split(new char[] { '|' });
                foreach (string ss in strings)
                    productStates.Add(JsonUtility.FromJson<ProductState>(ss));
            }
        }
         catch(Exception) {}

        updated |= IAP_Product.PurchaseIncludedProducts();
        string id = ObscuredPrefs.GetString("ProfileID", string.Empty);
        // SelectByID loads all profiles when none are loaded yet. It returns false for an unknown
        // or empty ID, and the Save that follows then stores the ID of whichever profile became
        // current.
        updated |= !Profile.SelectByID(id);

        if (updated)
            Save();
    }

    public void Save()
    {
        /* Locally, we're storing the last engaged profile UID -- the rest of it stays in the profile dat file.
        Cloud profiles, instead, are using just the profile time for order, and the rest of shared structure is
        stored in the single (as of this version) blob in the cloud. */

        ObscuredPrefs.SetString("ProfileID", Profile.current.id);

        PlayerPrefs.SetInt("ProfileVersion", SAVE_VERSION);

        PlayerPrefs.SetInt("LowPowerMode", lowPowerMode ? 1 : 0);

        // Builds "|a|b"; the leading separator is then cut to give "a|b". An empty list stores an
        // empty string, which Load skips.
        string strs = string.Empty;
        foreach (ProductState s in productStates)
            strs += "|" + JsonUtility.ToJson(s);

        if (strs.Length > 0) strs = strs.Substring(1);
        ObscuredPrefs.SetString("Prost", strs);

        ObscuredPrefs.Save();
    }

    public void SetScreenSize(int width, int height, bool save = true)
    {
    }

    public ProductState GetProductState(string id)
    {
        for (int i = 0, cnt = productStates.Count; i < cnt; i++)
            if (productStates[i].id == id)
                return productStates[i];

        return null;
    }

    /// <summary>
    /// Returns false without touching the state when it is already owned, so a repeated purchase
    /// keeps its first date.
    /// </summary>
    public bool PurchaseProduct(IAP_Product product, bool saveState = true)
    {
        ProductState state = GetProductState(product.id);
        if (state == null)
        {
            state = new ProductState(product.id);
            productStates.Add(state);
        }

        if (state.isOwned)
            return false;

        state.datePurchased = DateTime.UtcNow;
        if (saveState)
            Save();
        return true;
    }

    /// <summary>
    /// A product with no state is offered at once. Offered 3 days ago with minDaysBetween 2 gives 3
    /// &gt; 2, which is true.
    /// </summary>
    public bool ShouldOffer(IAP_Product product, float minDaysBetween)
    {
        if (product == null || !product.isAvailableToPurchase) return false;

        ProductState state = GetProductState(product.id);
        if (state != null && state.isOwned)
            return false;

        if (state == null)
            return true;

        var now = DateTime.UtcNow;
        return (now - state.dateOffered).TotalDays > minDaysBetween;
    }

    /// <summary>
    /// Owned products keep their last offer time. Every other call saves immediately.
    /// </summary>
    public void MarkOffered(IAP_Product product)
    {
        ProductState state = GetProductState(product.id);
        if (state != null && state.isOwned)
            return;

        if (state == null)
        {
            state = new ProductState(product.id);
            productStates.Add(state);
        }

        state.dateOffered = DateTime.UtcNow;
        Save();
    }
}
