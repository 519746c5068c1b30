using System.Collections;
using TMPro;
using I2.Loc;
using UnityEngine;

/// <summary>
/// The map's stats popup over a node: the level's (or, over a gate, the whole world's) best time
/// and most moves left, with the new-highscore flags and an optional help line.
/// </summary>
[DisallowMultipleComponent]
public class UIMapStatsPopup : MonoBehaviour
{
	public TextMeshProUGUI textTitle;
	public TextMeshProUGUI textTime;
	public TextMeshProUGUI textMoves;
	public GameObject objNewBestTime;
	public GameObject objNewMovesLeft;
	public GameObject objHelp;
	public TextMeshProUGUI textHelp;
	public Vector3 offsetFromNode = Vector3.zero;
	public float secondsToAutoClose = 4f;
	public string textNoScore = "-";

	/// <summary>
	/// closeAutomatically is for the popups the map opens by itself (new highscore, world
	/// complete); one the player opened stays until a tap on the map closes it.
	/// </summary>
	public void OpenFor(UIMapNode node, World.Scoreboard highlight, bool closeAutomatically = false, string helpTerm = null)
	{
		string title = string.Empty;
		float timeBest = 0;
		int movesRemain = -1;

		UIMapNodePuzzle puzzle = node as UIMapNodePuzzle;
		UIMapNodeGate gate = node as UIMapNodeGate;
		if (puzzle && puzzle.puzzle)
		{
			title = Translate(puzzle.puzzle.title_translation);
			LevelProgress progress = Profile.current ? Profile.current.GetProgress(puzzle.puzzle) : null;
			// Only a won level has scores; timeBest 0 and movesRemain -1 mean none was recorded.
			if (progress && progress.wins > 0)
			{
				timeBest = progress.timeBest;
				movesRemain = progress.movesRemain;
			}
		}
		else if (gate && gate.world)
		{
			title = Translate(gate.world.nameTerm);
			// Totals exist only once every level of an arcade world has a score.
			gate.world.GetTotalStats(Profile.current, out timeBest, out movesRemain);
		}

		textTitle.text = title;
		textTime.text = timeBest > 0 ? UIUtility.FormatTimer(timeBest) : textNoScore;
		textMoves.text = movesRemain >= 0 ? movesRemain.ToString() : textNoScore;

		if (objNewBestTime) objNewBestTime.SetActive((highlight & World.Scoreboard.BestTime) != 0);
		if (objNewMovesLeft) objNewMovesLeft.SetActive((highlight & World.Scoreboard.MovesLeft) != 0);

		bool hasHelp = !string.IsNullOrEmpty(helpTerm);
		if (objHelp) objHelp.SetActive(hasHelp);
		if (textHelp) textHelp.text = hasHelp ? Translate(helpTerm) : string.Empty;

		transform.position = node.center + offsetFromNode;
		gameObject.SetActive(true);

		StopAllCoroutines();
		if (closeAutomatically && gameObject.activeInHierarchy)
		{
			StartCoroutine(closeAfterDelay());
		}
	}

	public void Close()
	{
		StopAllCoroutines();
		if (gameObject.activeSelf)
		{
			gameObject.SetActive(false);
		}
	}

	IEnumerator closeAfterDelay()
	{
		yield return new WaitForSecondsRealtime(secondsToAutoClose);
		Close();
	}

	/// <summary>
	/// A level's title may be a term or its plain text; anything that is no term is shown as is.
	/// </summary>
	private static string Translate(string termOrText)
	{
		if (string.IsNullOrEmpty(termOrText) || LocalizationManager.GetTermData(termOrText) == null)
		{
			return termOrText ?? string.Empty;
		}
		return LocalizationManager.GetTranslation(termOrText);
	}
}
