/*
 * Loads every Achievement asset under pathToAchievements in Awake, sorts them by orderBy, and
 * publishes itself as the static instance. The Update_ methods write clamped counts into the
 * current profile, except Update_Win, which only reports for achievements whose counts come from
 * worlds. Each change goes through SyncPlatformAccounts, which sends the percent to the Social API
 * when a user is signed in and may show a notification.
 */
using UnityEngine;
using System;
using static Foam;

// Keeps track of key game stats and relays them to the achievement manager.

public class AchievementManager : MonoBehaviour
{
	#region Setup ----------------------------------------------------------------------------------

	public string pathToAchievements = "Achievements";
	public static AchievementManager instance;
	public Achievement[] achievements { get; private set; }

	public int CountComplete(Profile profile)
	{
		int count = 0;

		foreach(Achievement ach in achievements)
		if(ach.GetProgress(profile) >= 1)
			count++;

		return count;
	}

	/// <summary>
	/// Partial progress scores only for incremental achievements: 0.4 on one worth 50 points adds
	/// 20, but nothing if it is not incremental.
	/// </summary>
	public int CalcProgressScore(Profile profile)
	{
		float score = 0;

		foreach(Achievement ach in achievements)
		{
			float progress = ach.GetProgress(profile);

			if(progress < 1 && !ach.isIncremental)
				progress = 0;
			
			score += progress * ach.points;
		}

		return Mathf.RoundToInt(score);
	}

	void Awake()
	{
		instance = this;
		achievements = Resources.LoadAll<Achievement>(pathToAchievements);

		System.Array.Sort(achievements, delegate(Achievement a, Achievement b) { return a.orderBy - b.orderBy; });
	}

	#endregion
	#region Updates --------------------------------------------------------------------------------

	// Update_Something methods are the only way to write to persistent achievement progress.
	//     Returns boolean indication if the change resulted in a notification.

	public bool Update_Collect(Cell.Color color, int amount)
	{
		if(amount == 0)
			return false;

		bool updated = false;

		// Update progress
		foreach(Achievement ach in achievements)
		if(ach.type == Achievement.Type.CollectColors && ach.goalColor == color && ach.goalCount > 0)
		{
			Achievement.Progress progress = Profile.current.GetProgress(ach);
			int count = progress.count;
		
			// Example: goal 100, count 95, amount 10 gives 100, so a delta of 5 is reported.
			progress.count = Mathf.Min(progress.count + amount, ach.goalCount);

			if(progress.count != count)
			{
				SyncPlatformAccounts(ach, progress.count - count);
				
				updated = true;
			}
		}
		
		return updated;
	}

	/// <summary>
	/// Reports every win for CompleteGame and for matching world or area types; those counts come
	/// from the worlds, so nothing is stored here.
	/// </summary>
	public void Update_Win(World world)
	{
		foreach(Achievement ach in achievements)
		{
			bool updates = false;

			switch(ach.type)
			{
			case Achievement.Type.CompleteGame: updates = true; break;
			case Achievement.Type.CompleteWorld: updates = (ach.goalWorld == world); break;
			case Achievement.Type.CompleteAreaPuzzles: updates = world.isPuzzleWorld; break;
			case Achievement.Type.CompleteAreaArcade: updates = world.isArcadeWorld; break;
			}

			if(updates)
				SyncPlatformAccounts(ach, 1);
		}
	}

	public bool Update_Increment(Achievement.Type type)
	{
		bool updated = false;

		// Update progress
		foreach(Achievement ach in achievements)
		if(ach.type == type && ach.goalCount > 0)
		{
			Achievement.Progress progress = Profile.current.GetProgress(ach);

			// A count already at its goal is left alone and reported as no change.
			if(progress.count < ach.goalCount)
			{
				progress.count ++;
				SyncPlatformAccounts(ach, 1);

				updated = true;
			}
		}
		
		return updated;
	}

	public bool Update_HighScore(Achievement.Type type, int score, bool onlyLargestGoal = true)
	{
		bool updated = false;

		// Update progress
		for(int i = achievements.Length-1; i >= 0; i--)
		{
			Achievement ach = achievements[i];
			
			if(ach.type == type && ach.goalCount > 0)
			{
				Achievement.Progress progress = Profile.current.GetProgress(ach);
				// The count never drops: progress 30, score 45 and goal 40 give 40, a delta of 10.
				var count = Mathf.Min(Mathf.Max(progress.count, score), ach.goalCount);

				if(progress.count != count)
				{
					int delta = count - progress.count;
					progress.count = count;
					SyncPlatformAccounts(ach, delta);
					
					updated = true;
				}

				if(onlyLargestGoal && score >= ach.goalCount)
					break; //faster...
			}
		}
		
		return updated;
	}

	#endregion
	#region Internals ------------------------------------------------------------------------------
	
	void SyncPlatformAccounts(Achievement ach, int delta)
	{
		// Find out if we should notify the user of the change
		bool shouldNotify = false;

		switch(ach.showUpdates)
		{
		case Achievement.ShowUpdates.AnyChange: shouldNotify = true; break;
		// Notifies on every call made once the achievement is unlocked.
		case Achievement.ShowUpdates.OnComplete: shouldNotify = ach.unlocked; break;
		
		case Achievement.ShowUpdates.Halfway:
			int count = ach.GetCount(Profile.current);
			int needs = ach.GetGoalCount();
			// Half rounds up: with a goal of 5 it is 3, so a step from 2 to 3 notifies, 3 to 4
			// does not, and reaching 5 does.
			int half = (needs+1)/2;
			shouldNotify = count >= needs || ((count >= half) && (count-delta < half));
			break;
		}

		// Update on our platform, nofitying the user if needed...

        if(UnityEngine.Social.localUser != null && UnityEngine.Social.localUser.authenticated)
		    UnityEngine.Social.ReportProgress(ach.googlePlayID, ach.GetProgress(Profile.current) * 100, null);
		
		if(shouldNotify && UIAchievementNotifier.instance)
			UIAchievementNotifier.instance.Show(ach);
	}
	
	#endregion
}
