// Stand-in for Heyzap (Fyber FairBid) ads: every placement has an ad ready unless a test sets no fill; a shown ad reports a completed view on the next frame through the display listeners.
using System;
using System.Collections;
using UnityEngine;

namespace Heyzap
{
	public static class HeyzapAds
	{
		// For tests only: while set, no placement has an ad (no fill).
		public static bool NoFillForTest;

		public static void Start(string publisherId, int options)
		{
		}

		public static void ShowDebugLogs()
		{
		}

		public static void ShowThirdPartyDebugLogs()
		{
		}

		public static void SetGdprConsent(bool consent)
		{
		}

		public static void ShowMediationTestSuite()
		{
		}

		public static bool OnBackPressed()
		{
			return false;
		}
	}

	public class HZShowOptions
	{
		public string Tag = "default";
	}

	public class HZIncentivizedShowOptions : HZShowOptions
	{
	}

	public class HZOfferWallShowOptions : HZShowOptions
	{
	}

	// What every kind of ad does; the type argument gives each kind its own listener.
	public class HZAd<TKind>
	{
		public delegate void AdDisplayListener(string state, string tag);
		private static AdDisplayListener listener;

		public static void SetDisplayListener(AdDisplayListener displayListener) { listener = displayListener; }
		public static void Fetch(string tag) { }
		public static bool IsAvailable(string tag) { return !HeyzapAds.NoFillForTest; }

		protected static void Show(HZShowOptions options, bool incentivized)
		{
			AdPlayer.Play(options.Tag, incentivized, (state, tag) => { if (listener != null) listener(state, tag); });
		}
	}

	public class HZInterstitialAd : HZAd<HZInterstitialAd>
	{
		public static void ShowWithOptions(HZShowOptions options) { Show(options, false); }
	}

	public class HZVideoAd : HZAd<HZVideoAd>
	{
		public static void ShowWithOptions(HZShowOptions options) { Show(options, false); }
	}

	public class HZIncentivizedAd : HZAd<HZIncentivizedAd>
	{
		public static void ShowWithOptions(HZIncentivizedShowOptions options) { Show(options, true); }
	}

	public class HZOfferWallAd : HZAd<HZOfferWallAd>
	{
		public static void ShowWithOptions(HZOfferWallShowOptions options) { Show(options, false); }
	}

	// Plays an ad as a view of no length: on the next frame "show", then for a rewarded ad
	// "incentivized_result_complete", then "hide".
	internal class AdPlayer : MonoBehaviour
	{
		private static AdPlayer instance;

		public static void Play(string tag, bool incentivized, Action<string, string> report)
		{
			if (instance == null)
			{
				var go = new GameObject("HeyzapAds");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<AdPlayer>();
			}
			instance.StartCoroutine(instance.PlayNextFrame(tag, incentivized, report));
		}

		private IEnumerator PlayNextFrame(string tag, bool incentivized, Action<string, string> report)
		{
			yield return null;
			report("show", tag);
			if (incentivized)
				report("incentivized_result_complete", tag);
			report("hide", tag);
		}
	}
}
