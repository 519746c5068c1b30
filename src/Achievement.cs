/*
 * Defines one achievement as an asset and turns a profile's state into a progress value between 0
 * and 1. Completion types derive their counts and goals from worlds and puzzle totals; the other
 * types read a stored count and use goalCount. One-shot achievements report 0 or 1; continuous
 * ones report count over goal, clamped.
 */
using UnityEngine;
using static Foam;

// This class is intended to define a template from which many instances of player progress (each represented as a counter)
// can be tracked. All counters from all users will refer to this one achievement object as its definition.
public class Achievement : ScriptableObject
{
	public enum Type
	{
		CollectColors,
		MakeWilds,
		InfinityMatchLength,
		MatchWithWilds,

		CompleteWorld,
		CompleteAreaPuzzles,
		CompleteAreaArcade,
		CompleteGame,

		SkillMovesPuzzle,
		SkillMovesArcade,
		SkillMatchToDeflating,
		SkillStopDeflation,

		StruggleAttempts,
		StruggleJellyCrab,
		StruggleStarLost,
		StruggleBoundary,
	}

	//achievement definition
	public Type type;
	public int goalCount = 1;
	public Color colorBar = Color.blue;
	public Cell.Color goalColor; //only for some types
	public World goalWorld; //only for some types
	public bool hidden;
	/// <summary>
	/// The four listed types are never incremental; any other type is, unless hidden.
	/// </summary>
	public bool isIncremental { get { switch(type) {
						case Type.InfinityMatchLength: case Type.MatchWithWilds:
						case Type.SkillMatchToDeflating: case Type.SkillStopDeflation: return false;
						default: return !hidden;
					} } }


	public ShowUpdates showUpdates = ShowUpdates.OnComplete;
	public int points;
	public Sprite iconTrophy;
	public int orderBy;

	public string googlePlayID;

	//UI-facing queries:

	public bool unlocked { get { return progress >= 1; } }
	public float progress { get { return GetProgress(Profile.current); } }

	public float GetProgress(Profile profile)
	{
		int count = GetCount(profile);
		// Example: goalCount 10 with count 4 gives 0.4; a hidden achievement with goalCount 1 and
		// count 3 gives 1.
		bool isContinuous = isIncremental || goalCount > 1;

		if(!isContinuous)
			return count != 0? 1f : 0f;
		else
			return Mathf.Clamp01((float)count / GetGoalCount());
	}

	public int GetCount(Profile profile)
	{
		switch(type)
		{
		case Type.CompleteGame: return profile.CountSolvedPuzzles();
		case Type.CompleteWorld: return goalWorld.CountComplete(profile);
		// Sums the worlds with group IDs 1 to 3; GetGoalCount sums their level counts the same
		// way.
		case Type.CompleteAreaArcade: return World.FindByGroupID(1).CountComplete(profile) + World.FindByGroupID(2).CountComplete(profile) + World.FindByGroupID(3).CountComplete(profile);
		case Type.CompleteAreaPuzzles: return World.FindByGroupID(4).CountComplete(profile) + World.FindByGroupID(5).CountComplete(profile) + World.FindByGroupID(6).CountComplete(profile);
		default: return profile.GetProgress(this).count;
		}
	}

	public int GetGoalCount()
	{
		switch(type)
		{
		case Type.CompleteGame: return World.totalPuzzles;
		// CompleteWorld needs goalWorld set, or both counting methods fail.
		case Type.CompleteWorld: return goalWorld.levels.Length;
		case Type.CompleteAreaArcade: return World.FindByGroupID(1).levels.Length + World.FindByGroupID(2).levels.Length + World.FindByGroupID(3).levels.Length;
		case Type.CompleteAreaPuzzles: return World.FindByGroupID(4).levels.Length + World.FindByGroupID(5).levels.Length + World.FindByGroupID(6).levels.Length;
		default: return goalCount;
		}
	}
	[System.Serializable]
	public class Progress
	{
		/// <summary>
		/// Stored count per profile; the manager clamps it to goalCount.
		/// </summary>
		public int count;
	}

	/// <summary>
	/// Read by the manager to decide when a change shows a notification.
	/// </summary>
	public enum ShowUpdates
	{
		OnComplete,
		Halfway,
		AnyChange,
		Never,
	}
}
