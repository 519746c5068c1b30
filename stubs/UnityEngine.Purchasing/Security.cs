// Stand-in for Unity IAP receipt validation (UnityEngine.Purchasing.Security) and its generated key classes: no key is held; only receipts the stand-in store issued validate.
using System;

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message)
		{
		}
	}

	public enum GooglePurchaseState
	{
		Purchased,
		Cancelled,
		Refunded,
	}

	public interface IPurchaseReceipt
	{
		string transactionID { get; }
		string productID { get; }
		DateTime purchaseDate { get; }
	}

	public class GooglePlayReceipt : IPurchaseReceipt
	{
		public string productID { get; private set; }
		public string transactionID { get; private set; }
		public string packageName { get; private set; }
		public DateTime purchaseDate { get; private set; }
		public GooglePurchaseState purchaseState { get; private set; }

		public GooglePlayReceipt(string productID, string transactionID, string packageName, DateTime purchaseTime, GooglePurchaseState purchaseState)
		{
			this.productID = productID;
			this.transactionID = transactionID;
			this.packageName = packageName;
			purchaseDate = purchaseTime;
			this.purchaseState = purchaseState;
		}
	}

	public static class GooglePlayTangle
	{
		public static byte[] Data() { return new byte[0]; }
	}

	public static class AppleTangle
	{
		public static byte[] Data() { return new byte[0]; }
	}

	public class CrossPlatformValidator
	{
		private readonly string appBundleId;

		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
			this.appBundleId = appBundleId;
		}

		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			if (string.IsNullOrEmpty(unityIAPReceipt) || !StandInStore.issuedReceipts.Contains(unityIAPReceipt))
				throw new IAPSecurityException("receipt not issued by this store");
			string transactionID = Field(unityIAPReceipt, "TransactionID");
			string productID = Field(unityIAPReceipt, "Payload");
			// The purchase date is the moment of validation and the package name is the bundle id
			// given to the constructor, whereas Unity IAP reads both from the signed receipt.
			return new IPurchaseReceipt[] { new GooglePlayReceipt(productID, transactionID, appBundleId, DateTime.UtcNow, GooglePurchaseState.Purchased) };
		}

		private static string Field(string receipt, string name)
		{
			string key = "\"" + name + "\":\"";
			int start = receipt.IndexOf(key, StringComparison.Ordinal) + key.Length;
			return receipt.Substring(start, receipt.IndexOf('"', start) - start);
		}
	}
}
