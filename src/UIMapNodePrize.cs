/*
 * Marks a prize on the map. It shows its prize icon until unlocked, and its unlock sequence flies
 * one ticket per ticketColors entry from the node to the ticket counter, adding 1 to the counter
 * as each ticket lands.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent(typeof(Image))]
[DisallowMultipleComponent]
public class UIMapNodePrize : UIMapNodeFork
{
	#region inspector properties

	public GameObject childPrizeIcon;
    public TicketCounter ticketCounter;
    public MissileManager missileManager;
    public Color[] ticketColors;

	#endregion

	#region public mmethods

	public override void Refresh()
	{
		base.Refresh();
		childPrizeIcon.SetActive(!isUnlocked);
	}

	public override IEnumerator animateUnlocked()
	{
		Refresh();

		// Achievement notifications stay paused for the whole sequence. With 4 colors: four
		// launches 0.25 s apart, a 1.5 s wait, a zoom to the next hotspot, then 1 s more before
		// resuming.
		UIAchievementNotifier.instance.Pause(true);
        int count = ticketColors.Length;
        for (int i = 0; i < count; i++)
        {
            MissileSeeking ticket = missileManager.FlyTicketFrom(transform.position, ticketColors[i], OnTargetReached);
            ticket.target = ticketCounter.imageCurrency.transform;
            yield return new WaitForSeconds(0.25f);
        }
        yield return new WaitForSeconds(1.5f);

        metaverse.ZoomToNextHotSpot(metaverse.FindContainerFor(this));
        yield return new WaitForSeconds(1.0f);
        UIAchievementNotifier.instance.Pause(false);
	}

    /// <summary>
    /// Runs once per ticket that reaches the counter.
    /// </summary>
    void OnTargetReached(MissileSeeking missile)
    {
        ticketCounter.ChangeValue(1);
    }

	#endregion
}
