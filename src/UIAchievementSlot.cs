using TMPro;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One achievement as a row: name, progress bar and count, trophy and done mark. Every field is
/// optional, so the normal, hidden and incremental rows wire only what they show. The row fills
/// itself when it is enabled, so achievement must be set while it is still inactive.
/// </summary>
public class UIAchievementSlot : MonoBehaviour
{
	const string TERM_CATEGORY = "Achievements/";

	public TextMeshProUGUI textName;
	public TextMeshProUGUI textProgress;
	public Image imageBar;
	public Image imageIcon;
	public GameObject objDone;

	[System.NonSerialized] public Achievement achievement;

	void OnEnable()
	{
		if (achievement == null || Profile.current == null)
		{
			return;
		}

		bool unlocked = achievement.unlocked;

		// A hidden achievement keeps its name secret until it is unlocked.
		if (textName && (unlocked || !achievement.hidden))
		{
			string term = TERM_CATEGORY + achievement.name;
			textName.text = LocalizationManager.GetTermData(term) != null ? LocalizationManager.GetTranslation(term) : achievement.name;
		}

		if (textProgress)
		{
			int goal = achievement.GetGoalCount();
			textProgress.SetText("{0} / {1}", Mathf.Min(achievement.GetCount(Profile.current), goal), goal);
		}

		if (imageBar)
		{
			imageBar.fillAmount = achievement.progress;
			imageBar.color = achievement.colorBar;
		}

		if (imageIcon && achievement.iconTrophy)
		{
			imageIcon.sprite = achievement.iconTrophy;
		}

		if (objDone)
		{
			objDone.SetActive(unlocked);
		}
	}
}
