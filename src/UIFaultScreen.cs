/*
 * Shows a failure screen styled by the reason set before enabling: it colours and localizes the
 * title and body and shows that reason's graphic, then plays its sound and counts an achievement
 * once the fade-in ends.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using Fabric;

public class UIFaultScreen : MonoBehaviour, UIFader.IFadeInEndHandler {
	public TextMeshProUGUI titleText;
	public Localize titleLocalizer;
	public Localize bodyLocalizer;

	// all must have one (empty = hide graphics but keep defaults)
	public enum Reason { BoundaryFault, PredatorKill, StarLost }
	public ReasonInfo[] reasons;

	// set by whomever enables this screen
	[System.NonSerialized, HideInInspector]
	public Reason reason = 0;

	[System.Serializable]
	public class ReasonInfo {
		public Color color;
		[TermsPopup]
		public string title;
		[TermsPopup]
		public string body;
		public RectTransform graphic;
		[FabricEvent]
		public string audioToPlay;
	}

	void OnEnable() {
		// apply reason
		ReasonInfo info = reasons[(int)reason];
		titleText.color = info.color;
		titleLocalizer.SetTerm (info.title);
		bodyLocalizer.SetTerm (info.body);
		// Every other reason's graphic is switched off, so reasons needs one entry per enum value,
		// in enum order.
		for (int i = 0; i < reasons.Length; ++i) {
			reasons[i].graphic.gameObject.SetActive(i == (int)reason);
		}
	}

	public void OnFadeInEnd() {
		EventManager.Instance.PostEvent (reasons[(int)reason].audioToPlay);

		// register for achievement
		if (AchievementManager.instance) {
			// BoundaryFault maps to StruggleBoundary, PredatorKill to StruggleJellyCrab, and any
			// other reason to StruggleStarLost.
			Achievement.Type achiev = (reason == Reason.BoundaryFault) ? Achievement.Type.StruggleBoundary :
				((reason == Reason.PredatorKill) ? Achievement.Type.StruggleJellyCrab : Achievement.Type.StruggleStarLost);
			bool queue = AchievementManager.instance.Update_Increment(achiev);
			// The profile is saved only when Update_Increment returns true.
			if (queue) {
				Profile.current.Save();
			}
		}
	}
}
