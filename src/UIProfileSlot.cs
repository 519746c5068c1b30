/*
 * Shows one profile slot on the profiles screen, or an empty new-player slot when its profile is
 * null. SetProfile stores the profile and calls Refresh, which fills the name, cloud icon, puzzle
 * and achievement counts and level thumbnail. Refresh also picks the button sprite and highlight
 * from whether this slot holds the current profile. The click handlers repeat the same decision
 * and pass each action to the parent UIScreenProfiles, doing nothing if there is none.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class UIProfileSlot : MonoBehaviour
{
	public UILevelThumbnail thumb;

	public Localize localizeProfileName;
	public TextMeshProUGUI textPuzzles;
	public TextMeshProUGUI textAchievements;

	public Image imageButton;
	public Image imageEditIcon;
	public Image imageCloudIcon;

	public float spacingToIcon;

	public Sprite spriteButtonPlay;
	public Sprite spriteButtonNew;
	public Sprite spriteButtonDelete;
	public Sprite spriteButtonRestart;

	public Image imageSelected;
	public Image imageHighlight;
	public CanvasGroup groupToFadeForNewPlayer;

	public Color colorSelected = new Color(1f, 1f, 1f, 0.4f);
	public Color colorNewPlayer = new Color(1f, 1f, 1f, 0.25f);

	[System.NonSerialized] public Profile profile;

	/// <summary>
	/// Color.clear marks the normal highlight color as not yet captured; SetProfile reads it once
	/// from imageHighlight.
	/// </summary>
	private Color colorNormal = Color.clear;

	public void SetProfile(Profile init, bool show = true)
	{
		if (colorNormal == Color.clear) colorNormal = imageHighlight.color;

		// With show false the slot is hidden and keeps its previous profile.
		if (show)
		{
			profile = init;
			Refresh();
		}
		gameObject.SetActive(show);
	}

	private void Refresh()
	{
		bool isCurrent = profile == Profile.current;

		// An empty slot uses name index 0, giving the term Profiles/Names/0.
		int index = profile ? profile.indexName : 0;
		localizeProfileName.SetTerm("Profiles/Names/" + index);

		if (imageEditIcon)
		{
			imageEditIcon.gameObject.SetActive(isCurrent);
		}

		if (imageCloudIcon)
		{
			imageCloudIcon.gameObject.SetActive(profile && profile.isSavedToCloud);
			var textName = localizeProfileName.GetComponent<TextMeshProUGUI>();
			// The mesh update makes bounds reflect the new name, so the cloud icon sits
			// spacingToIcon past the end of the rendered name.
			textName.ForceMeshUpdate();
			Vector2 pos = ((RectTransform)imageCloudIcon.transform).anchoredPosition;
			pos.x = ((RectTransform)textName.transform).anchoredPosition.x + textName.bounds.size.x + spacingToIcon;
			((RectTransform)imageCloudIcon.transform).anchoredPosition = pos;
		}

		int puzzlesSolved = 0;
		int achievementsComplete = 0;
		int achievementCount = AchievementManager.instance ? AchievementManager.instance.achievements.Length : 0;
		int puzzleCount = World.totalPuzzles;

		if (profile)
		{
			puzzlesSolved = profile.CountSolvedPuzzles();
			achievementsComplete = AchievementManager.instance ? AchievementManager.instance.CountComplete(profile) : 0;
			textPuzzles.SetText("{0}/{1}", puzzlesSolved, puzzleCount);
			textAchievements.SetText("{0}/{1}", achievementsComplete, achievementCount);
		}
		else
		{
			textPuzzles.text = " ";
			textAchievements.text = " ";
		}

		LevelAsset levelToShow = profile ? profile.levelLastPlayed : null;
		// With no last-played level, the slot shows the first level of group 0.
		if (levelToShow == null)
		{
			levelToShow = World.FindByGroupID(0).levels[0];
		}

		thumb.Setup(levelToShow, profile ? profile.colorset : ColorSet.DefaultID);

		imageSelected.gameObject.SetActive(isCurrent);

		// For the current profile: Play if it is the only profile and has no solved puzzles,
		// Restart if it is the only one and has progress, Delete when other profiles exist. Other
		// slots show New when empty, otherwise Play. OnButtonClick follows the same mapping.
		imageButton.sprite = isCurrent ?
			(Profile.countProfiles == 1 ?
				(profile.CountSolvedPuzzles() == 0 ? spriteButtonPlay : spriteButtonRestart) :
				spriteButtonDelete) :
			(profile == null ? spriteButtonNew : spriteButtonPlay);

		groupToFadeForNewPlayer.alpha = profile ? 1f : 0.5f;

		imageHighlight.color = isCurrent ? colorSelected : (profile ? colorNormal : colorNewPlayer);
	}

	public void OnMainSlotClick()
	{
		// Clicking the current or the empty slot opens the name prompt; any other slot switches to
		// its profile.
		if ((profile == Profile.current) || (profile == null))
		{
			PromptForRename();
		}
		else
		{
			var uiProfiles = GetComponentInParent<UIScreenProfiles>();
			if (uiProfiles)
			{
				uiProfiles.SwitchToProfile(profile);
			}
		}
	}

	public void OnButtonClick()
	{
		var uiProfiles = GetComponentInParent<UIScreenProfiles>();

		bool isCurrent = profile == Profile.current;
		if (isCurrent)
		{
			if (Profile.countProfiles == 1)
			{
				if ((profile.CountSolvedPuzzles() == 0) && uiProfiles)
				{
					uiProfiles.PlayProfile(profile);
				}
				else
				{
					PromptForReset();
				}
			}
			else
			{
				PromptForDelete();
			}
		}
		else if (profile == null)     // new player
		{
			PromptForRename();
		}
		else                    // play this profile
		{
			if (uiProfiles)
			{
				uiProfiles.PlayProfile(profile);
			}
		}
	}

	private void PromptForRename()
	{
		var uiProfiles = GetComponentInParent<UIScreenProfiles>();
		if (uiProfiles)
		{
			uiProfiles.PromptForProfileName(profile);
		}
	}

	private void PromptForReset()
	{
		var uiProfiles = GetComponentInParent<UIScreenProfiles>();
		if (uiProfiles)
		{
			uiProfiles.PromptForProfileReset(profile);
		}
	}

	private void PromptForDelete()
	{
		var uiProfiles = GetComponentInParent<UIScreenProfiles>();
		if (uiProfiles)
		{
			uiProfiles.PromptForProfileDelete(profile);
		}
	}
}
