/// <summary>
/// Enumerates four ad formats with explicit integer values from zero.
/// </summary>
public enum AdType {
	RewardVideo = 0,
	Interstitial = 1,
	SkippableVideo = 2,
	OfferWall = 3
}
