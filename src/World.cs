/*
 * Describes one world as a ScriptableObject asset that groups levels with visuals, audio, a
 * required product and leaderboard identifiers. Player state is not stored on the asset.
 * Completion, unlock and stats queries ask a Profile, either the one passed in or Profile.current,
 * for progress records keyed by level or world. Static helpers search, sort or count over a cache
 * that is filled on first use from Resources.FindObjectsOfTypeAll. UpdateLeaderboards builds on
 * GetTotalStats and reports totals only when every level of an arcade world has a valid win
 * record.
 */
using UnityEngine;
using ArrayExtensions;
using UnityEngine.Purchasing;

[System.Serializable]
public class World : ScriptableObject {
	public int groupID;
	public Sprite backgroundSprite;
	public Material backgroundMaterial;
	public GameObject prefabFloaters;
	public Sprite tokenShape;
	public IAP_Product productRequired;
	public LevelAsset[] levels;

	/// <summary>
	/// When false, IsUnlocked returns true without looking at profile progress.
	/// </summary>
	public bool gated = true;
	/// <summary>
	/// Only worlds with this set count in countProgressable, totalPuzzles and
	/// FindAlmostCompleteWorld.
	/// </summary>
	public bool trackProgress = true;
	public bool enableMicroFloaters = true;

	public string music = "InGame";

	[Fabric.FabricEvent]
	public string audioIntro = "Stingers/intro";

	public Color colorMoveCount = Color.gray;
	public Color tokenColor = Color.magenta;
	public Color tokenLocked = new Color(0f, 0f, 0f, 0.5f);
	[Header("Leaderboards")]
	public string googleLeaderboardID_Time;
	public string googleLeaderboardID_Moves;
	public string steamLeaderboardID_Time;
	public string steamLeaderboardID_Moves;

	public string nameOfNotifyIcon {
		get { return "notify_large_world_"+this.groupID; }
	}

	public string nameTerm {
		get { return "Map/World_"+this.groupID; }
	}

	/// <summary>
	/// Arcade status is fixed to group IDs 1 to 3, and GetTotalStats rejects any other world.
	/// </summary>
	public bool isArcadeWorld {
		get { return this.groupID==1 || this.groupID==2 || this.groupID==3; }
	}

	public bool isPuzzleWorld {
		get { return this.groupID==4 || this.groupID==5 || this.groupID==6; }
	}

	/// <summary>
	/// Uses Profile.current; an empty levels array counts as complete, since 0 equals 0.
	/// </summary>
	public bool complete {
		get { return this.CountComplete()==this.levels.Length; }
	}

	public bool unlocked {
		get { return this.IsUnlocked(); }
	}

	/// <summary>
	/// Counts levels with at least one win, and a missing progress record counts as incomplete. The
	/// argument falls back to Profile.current when it converts to false, for example when it is
	/// null.
	/// </summary>
	public int CountComplete( Profile profile = null ) {
		profile = profile ? profile : Profile.current;
		
		// Which levels are complete?
		var countComplete = 0;
		for ( var i=0; i<this.levels.Length; i++ ) {
			var level = this.levels[i];
			var levelProgress = profile.GetProgress(level);
			countComplete += (levelProgress==null || levelProgress.wins==0) ? 0 : 1;
		}
		return countComplete;
	}

	/// <summary>
	/// Works all or nothing: it returns false when the world is not arcade, the profile is null, or
	/// any level lacks a win, a positive best time or a non-negative move count. Example: best
	/// times of 20, 30 and 40 with moves of 2, 0 and 5 give 90 and 7.
	/// </summary>
	public bool GetTotalStats (Profile profile, out float timeTotal, out int movesRemainTotal) {
		timeTotal = 0;
		movesRemainTotal = -1;

		if (!this.isArcadeWorld || profile==null)
			return false;
		
		// Sums are kept in locals, so an early false leaves the out values at 0 and -1.
		float theTotalTime = 0;
		int theTotalMoves = 0;

		for ( var i=0; i<this.levels.Length; i++ ) {
			var levelProgress = profile.GetProgress(this.levels[i]);
			if (levelProgress==null || levelProgress.wins==0 ||
				levelProgress.timeBest<=0 || levelProgress.movesRemain<0)
				return false;

			theTotalTime += levelProgress.timeBest;
			theTotalMoves += levelProgress.movesRemain;
		}

		timeTotal = theTotalTime;
		movesRemainTotal = theTotalMoves;

		return true;
	}

	/// <summary>
	/// Ungated worlds, a null profile and a profile whose isUnlocked is true all count as unlocked;
	/// otherwise the world's own progress record decides.
	/// </summary>
	public bool IsUnlocked( Profile profile = null ) {
		profile = profile ? profile : Profile.current;

		if (profile==null || !this.gated || profile.isUnlocked)
			return true;

		var progress = profile.GetProgress(this);
		return progress.unlocked;
	}

	/// <summary>
	/// Writes only to Profile.current, unlike IsUnlocked, so a current profile must exist.
	/// </summary>
	public void Unlock() {
		var progress = Profile.current.GetProgress(this);
		progress.unlocked = true;
	}

	public bool anyLevelsWon {
		get {
			for ( var i=0; i<this.levels.Length; i++ ) {
				var level = this.levels[i];
				var progresssLevel = Profile.current.GetProgress(level);
				if (progresssLevel!=null && progresssLevel.wins>0)
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Looks only at the final level, which counts if it was passed or tried at least once; the
	/// levels array must not be empty.
	/// </summary>
	public bool isLastLevelPlayed {
		get {
			var level = this.levels[this.levels.Length-1];
			var progressLevel = Profile.current.GetProgress(level);
			return progressLevel!=null ? (progressLevel.hasBeenPassed || progressLevel.tries>0) : false;
		}
	}

	[System.Serializable]
	public class Progress {
		public bool unlocked = false;

		public Progress ( bool unlocked = false ) {
			this.unlocked = unlocked;
		}
	}

	public LevelAsset GetPreviousLevel ( LevelAsset current ) {
		return GetLevelRelative(current, -1);
	}

	public LevelAsset GetNextLevel ( LevelAsset current ) {
		return GetLevelRelative(current, +1);
	}

	/// <summary>
	/// Returns null when FindFrom gives a negative index or the offset leaves the array. Example:
	/// with four levels and current at index 3, offset +1 gives 4, so null.
	/// </summary>
	public LevelAsset GetLevelRelative ( LevelAsset current, int offset ) {
		var idCurrent = this.levels.FindFrom(current);
		var idOther = idCurrent + offset;
		if (idCurrent<0 || idOther<0 || idOther>=this.levels.Length)
			return null;
		return this.levels[idOther];
	}

	public int GetIndex (LevelAsset level) {
		return this.levels.FindFrom(level);
	}

	public LevelAsset FindLevelByName (string nameOfLevel) {
		for ( var i=0; i<this.levels.Length; i++ ) {
			if (this.levels[i].name==nameOfLevel)
				return this.levels[i];
		}
		return null;
	}

	/// <summary>
	/// An empty result is not kept, so GetAllWorlds retries until some World is loaded.
	/// </summary>
	static World[] worldsCache;

	public static World[] GetAllWorlds() {
		if (worldsCache!=null && worldsCache.Length>0)
			return worldsCache;
		// Finds only World assets that are already loaded in memory.
		worldsCache = Resources.FindObjectsOfTypeAll<World>();
		return worldsCache;
	}

	public static int countProgressable {
		get {
			var count = 0;
			var worlds = GetAllWorlds();
			for (var i=worlds.Length-1; i>=0; i--) {
				if (worlds[i].trackProgress)
					count++;
			}
			return count;
		}
	}

	public static int totalPuzzles {
		get {
			var count = 0;
			var worlds = GetAllWorlds();
			for (var i=worlds.Length-1; i>=0; i--) {
				if (worlds[i].trackProgress)
					count += worlds[i].levels.Length;
			}
			return count;
		}
	}

	public static World FindByGroupID ( int idGroup ) {
		foreach ( var world in GetAllWorlds() ) {
			if (world.groupID==idGroup)
				return world;
		}
		return null;
	}

	public static World FindByLevel ( LevelAsset level ) {
		var allWorlds = GetAllWorlds();
		for ( var iWorld=0; iWorld<allWorlds.Length; iWorld++ ) {
			var world = allWorlds[iWorld];
			var levels = world.levels;
			for ( var iLevel=0; iLevel<levels.Length; iLevel++ ) {
				if (levels[iLevel]==level)
					return world;
			}
		}
		return null;
	}
	
	public static World FindByLevelGUID ( string guid ) {
		var allWorlds = GetAllWorlds();
		for ( var iWorld=0; iWorld<allWorlds.Length; iWorld++ ) {
			var world = allWorlds[iWorld];
			var levels = world.levels;
			for ( var iLevel=0; iLevel<levels.Length; iLevel++ ) {
				// Skips null level slots, unlike FindByLevel.
				if (levels[iLevel] && levels[iLevel].guid==guid)
					return world;
			}
		}
		return null;
	}

	public static World FindFirstLocked(bool withConditionsNotMet = false) {
		var worlds = GetAllWorlds();
		// Sorts the shared cache in place by ascending groupID, so later GetAllWorlds callers see
		// that order too.
		System.Array.Sort( worlds, orderByGroupID );

		for ( var i=0; i<worlds.Length; i++ ) {
			var world = worlds[i];
			if (world && !world.unlocked)
				return world;
		}
		return null;
	}

	public static World FindFirstIncomplete() {
		var worlds = GetAllWorlds();
		System.Array.Sort( worlds, orderByGroupID );
		
		for ( var i=0; i<worlds.Length; i++ ) {
			var world = worlds[i];
			if (world!=null && world.unlocked && !world.complete)
				return world;
		}
		return null;
	}

	public static World FindAlmostCompleteWorld( out int remaining ) {
		var allWorlds = GetAllWorlds();
		var worlds = new World[allWorlds.Length];
		System.Array.Copy(allWorlds, worlds, allWorlds.Length);
		// Shuffles a copy so the cached order is kept; the first unlocked, tracked world with 1 to
		// 9 levels left is returned, at random.
		worlds.Shuffle();
		for (var i=0; i<worlds.Length; i++) {
			var world = worlds[i];
			if (world && world.trackProgress && world.unlocked) {
				remaining = world.levels.Length - world.CountComplete();
				if (remaining>0 && remaining<10)
					return world;
			}
		}
		remaining = 0;
		return null;
	}

	private static int orderByGroupID (World a, World b) {
		return a.groupID - b.groupID;
	}
	
	private static int orderByGroupIDReversed (World a, World b) {
		return b.groupID - a.groupID;
	}
	
	public void UpdateLeaderboards () {
		// Time is sent in milliseconds, so 93.5 seconds becomes 93500.
		const int timeMultiple = 1000;

		float timeTotal;
		int movesRemainTotal;

		if (!this.GetTotalStats(Profile.current, out timeTotal, out movesRemainTotal))
			return;

		const int minSecondsPerLevel = 10;
		// Totals at or below ten seconds per level are dropped; for example, five levels need more
		// than 50 seconds.
		if (timeTotal<=this.levels.Length*minSecondsPerLevel || movesRemainTotal<0)
			return;

		// Scores are sent only for an authenticated local user, and each leaderboard whose
		// identifier is empty is skipped.
		if (Social.localUser!=null && Social.localUser.authenticated) {
			if (!string.IsNullOrEmpty(this.googleLeaderboardID_Time)) {
				Social.ReportScore((long)Mathf.RoundToInt(timeTotal*timeMultiple), this.googleLeaderboardID_Time, null);
			}
			
			if (!string.IsNullOrEmpty(this.googleLeaderboardID_Moves)) {
				Social.ReportScore((long)movesRemainTotal, this.googleLeaderboardID_Moves, null);
			}
		}
	}

	/// <summary>
	/// Flags for the two score kinds; All combines both bits.
	/// </summary>
	[System.Flags]
	public enum Scoreboard
	{
		None = 0,
		BestTime = 0x01,
		MovesLeft = 0x02,
		All = 0x03
	}

}
