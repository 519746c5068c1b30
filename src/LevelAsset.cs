/*
 * Holds one puzzle's settings as a ScriptableObject: goals, toolbox, bubble spawner, seed lists
 * for bubbles, markers and hints, radii and bonus-offer flags. OnEnable fills any missing
 * collections with defaults and creates two thumbnail loaders, one for the normal colorset and one
 * for the colorblind colorset. A GameController polls each nested Goal through check, which asks
 * whether the goal is met now, and through likely, which asks whether it will be met once pending
 * matches resolve. Several goal types only pass after their condition has held for a second,
 * tracked by a per-goal timer. AsyncThumbnail loads sprites from Resources text assets and shares
 * them through a reference count.
 */
using UnityEngine;
using UnityEngine.Serialization;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class LevelAsset : ScriptableObject {

    /// <summary>
    /// translate builds default terms from this prefix, the asset name and a suffix, so an asset
    /// named Level3 looks up the title term "Puzzle/Level3:title".
    /// </summary>
    public const string I2LOC_CATEGORY = "Puzzle/";

    [HideInInspector] public string guid;
    [HideInInspector] public string term_goal;
    [HideInInspector] public string term_tip;

	public string title = string.Empty;
	[TextArea(2,5)] public string directions;
    [TextArea(1,3)] public string tip;
    public Sprite iconGoal;
    public TweakPressure tweakPressures;
    public bool collectOnlyGoalColors;
    public TutorialGuide tutorialGuide;
	public HintMode hintMode;

	[Space(10)]
	[Range(  1, 100)] public int movesToStart = 30;

	[Space(10)]
	public Goal[] goals;
	
	[Space(10)]
	public Toolbox.Tool[] toolbox;

    [Space(10)]
    public BubbleSpawner bubbleSpawner;

    [Space(10)]
	public List<BubbleSeed> bubbles;

    public List<MarkerSeed> markers;
    public List<HintSeed> hints;

    [TooltipAttribute("Requires goal set to \"Size Reduction\" below.")]
    [Range(.4f, 1.75f)]
    [FormerlySerializedAs("circleRadius")]
    public float innerRadius = .7f;

    [TooltipAttribute("Requires bubble spawner or moves>=15 and radius>0.")]
    [Range(0f, 5f)]
	public float outerRadius = 2f;

    public bool enableWilds = true;
    public bool enableMoveBonus = true;
    [EnumFlagsToggleAttribute] public BonusOffer bonusOffers =
        BonusOffer.ExtraMoves | BonusOffer.ExpandBorder |
        BonusOffer.StartWild | BonusOffer.BiggerGoal | BonusOffer.Shuffle;

    public bool shuffledDeck = true;

    /// <summary>
    /// Cached result for isTestLevel; being non-serialized it starts at Unknown after every load
    /// and is worked out again on first use.
    /// </summary>
    [System.NonSerialized]
    protected Type type;

    public bool isTestLevel {
        get {
            if (type == Type.Unknown) {
                // A level counts as a test level when it has no guid, its name starts with "__",
                // or it is an instantiated copy ending in "(Clone)"; the answer is cached in type.
                type = (guid == null || name.StartsWith("__") || name.EndsWith("(Clone)")) ? Type.Test : Type.Normal;
            }
            return type == Type.Test;
        }
    }

    public bool isInfinite {
		// Needs goals to be non-null, which OnEnable ensures when it runs.
		get { return goals.Length == 0; }
	}

    public bool isArcadeStyle {
        // With 11 or more starting moves a level is always arcade style; with 8 to 10 it is arcade
        // style only if the deck is shuffled, so 9 moves with shuffledDeck is arcade and 9 without
        // it is not.
        get { return movesToStart > 10 || (movesToStart > 7 && shuffledDeck); }
    }

    public bool isBorderActive {
        // Needs a positive outerRadius, plus either a spawner trigger other than Off or an
        // arcade-style level.
        get { return (bubbleSpawner.trigger != BubbleSpawner.Trigger.Off || isArcadeStyle) && outerRadius > 0; }
    }

    public string title_translation {
        get { return translate(null, ":title", title); }
    }
    public string goal_translation {
        get { return translate(term_goal, ":goal", directions); }
    }
    public string tip_translation {
        get { return translate(term_tip, ":tip", tip); }
    }

    /// <summary>
    /// Returns a localization term key, not translated text, when an explicit term is given or a
    /// derived term exists; otherwise it returns the raw fallback text. An explicit term is
    /// returned without checking that it exists, and the title always uses the derived term.
    /// </summary>
    private string translate(string term, string suffix, string fallback) {
        if (string.IsNullOrEmpty(term)) {
            term = I2LOC_CATEGORY + name + suffix;
            if (I2.Loc.LocalizationManager.GetTermData(term) == null) {
                return fallback;
            }
        }
        return term;
    }

    public bool hasGoal(Goal.Type type) {
		for (int i=0; i < goals.Length; ++i) {
			if (goals[i].type == type) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first goal matching both type and color, or null when none does.
	/// </summary>
	public Goal findGoalWithColor(Goal.Type type, Foam.Cell.Color color) {
		foreach (Goal goal in goals) {
			if (goal.type == type && goal.color == color) {
				return goal;
			}
		}
		return null;
	}

	/// <summary>
	/// When collectOnlyGoalColors is set, a color is collectable only if a CollectColor goal names
	/// it; otherwise every color except brown and clear is collectable.
	/// </summary>
	public bool canCollectColor(Foam.Cell.Color color) {
		if (collectOnlyGoalColors) {
            return findGoalWithColor(Goal.Type.CollectColor, color) != null;
		} else {
			return color != Foam.Cell.Color.brown && color != Foam.Cell.Color.clear;
		}
	}

    /// <summary>
    /// Created in OnEnable; these load the normal and colorblind variants of this level's
    /// thumbnail.
    /// </summary>
    [System.NonSerialized] public LevelAsset.AsyncThumbnail thumbnail;
    [System.NonSerialized] public LevelAsset.AsyncThumbnail thumbnailCB;

    private void OnEnable() {
        // Stripping "(Clone)" lets an instantiated copy load the same thumbnail resources as the
        // asset it came from.
        var baseName = name.Contains("(Clone)")?
                name.Replace("(Clone)", string.Empty) : name;
        thumbnail = new LevelAsset.AsyncThumbnail(baseName, "normal");
        thumbnailCB = new LevelAsset.AsyncThumbnail(baseName, "colorblind");
        // A missing bubble list marks a fresh asset, so it also gets default directions text; no
        // other branch touches directions.
        if (bubbles == null) {
            directions = "Fit the bubbles into the goal circle";
            bubbles = new List<BubbleSeed>();
        }
        if (markers == null) {
            markers = new List<MarkerSeed>();
        }
        if (hints == null) {
            hints = new List<HintSeed>();
        }
        if (goals == null) {
            goals = new Goal[]{ new Goal(Goal.Type.SizeReduction) };
        }
        if (toolbox == null) {
            toolbox = new Toolbox.Tool[] {
                new Toolbox.Tool(Foam.Cell.Color.blue, 3),
                new Toolbox.Tool(Foam.Cell.Color.red, 3),
                new Toolbox.Tool(Foam.Cell.Color.yellow, 3),
                new Toolbox.Tool(Toolbox.Tool.Type.DeleteEdge, Foam.Cell.Color.clear, 3),
            };
        }
        // The spawner is replaced as a whole if it, its deck design or the deck definition is
        // missing.
        if (bubbleSpawner == null ||
            bubbleSpawner.deckDesign == null ||
            bubbleSpawner.deckDesign.definition == null) {

            bubbleSpawner = BubbleSpawner.CreateDefault();
        }
    }

    /// <summary>
    /// Counts the set flags among the five lowest bits (1, 2, 4, 8, 16), draws a uniform index with
    /// Random.Range over integers, then walks the bits again to return the flag at that index.
    /// Example: with bits 1, 4 and 16 set, available is 3, and a draw of 1 returns the flag with
    /// value 4. Bits above 16 are ignored, so if only such bits are set the walk finds nothing and
    /// reaches the error log.
    /// </summary>
    public BonusOffer pickRandomOffer() {
        if (bonusOffers == 0) {
            return BonusOffer.None;
        }
        int available = 0;
        for (int bit = 1; bit <= 16; bit <<= 1) {
            available += ((int)bonusOffers & bit) != 0 ? 1 : 0;
        }
        int pick = Random.Range(0, available);
        int n = 0;
        for (int bit = 1; bit <= 16; bit <<= 1) {
            if (((int)bonusOffers & bit) != 0) {
                if (n == pick) {
                    return (BonusOffer)bit;
                }
                ++n;
            }
        }
        Debug.LogError("Failed to pick random bonus offer!");
        return BonusOffer.None;
    }

    /// <summary>
    /// progress.hints counts unlocked hints and never goes past hints.Count. FastRunAll unlocks
    /// every hint at once, while other modes unlock one per call. The profile is saved only when
    /// the count changes.
    /// </summary>
    public void unlockNextHint() {
        LevelProgress progress = Profile.current.GetProgressOrInitialize(this);
        if (progress.hints < hints.Count) {
            if (hintMode == HintMode.FastRunAll) {
                progress.hints = hints.Count;
            } else {
                ++progress.hints;
            }
            Profile.current.Save(true);
        }
    }

    /// <summary>
    /// Searches every loaded LevelAsset, not only those referenced by a scene, and returns the
    /// first one with this guid, or null. Clones keep the guid, so which copy is returned depends
    /// on array order.
    /// </summary>
    public static LevelAsset FindByGUID(string guid) {
        LevelAsset[] all = Resources.FindObjectsOfTypeAll<LevelAsset>();
        for (int i=0; i < all.Length; ++i) {
            if (all[i].guid == guid) {
                return all[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Unknown is first so that the default value of the type field triggers the lazy check in
    /// isTestLevel.
    /// </summary>
    protected enum Type {
        Unknown,
        Test,
        Normal
    }

    /// <summary>
    /// One win condition; doesTypeUseCount and doesTypeUseColor say which of count and color the
    /// type reads.
    /// </summary>
    [System.Serializable]
    public class Goal {

        public enum Type {
            BubbleCount,            // fit all bubbles made
            CollectColor,           // collect a color
            AllOneColor,            // all one color (no mix)
            SizeReduction,          // expanding
            MarkersHappy,           // markers made them happy
            Survival,               // one cell left
            MatchLength,            // specific string length (of color)
            ColorCount,             // specific cell count
            NoDeflation,            // no deflating matches
            MarkersInOneCell,       // markers in one cell
        }

        public Type type;
        public int count;

        public Foam.Cell.Color color;

        /// <summary>
        /// Time at which a delayed condition was first seen true, with 0 meaning not yet.
        /// NoDeflation instead stores the time of the last match here.
        /// </summary>
        [System.NonSerialized]
        private float timeFirstHit;


		public Goal(Type type) {
			this.type = type;
			this.count = 0;
			this.color = Foam.Cell.Color.green;
		}

        public static bool doesTypeUseCount(Type t) {
            return t == Type.BubbleCount || t == Type.CollectColor || t == Type.ColorCount;
        }

        public static bool doesTypeUseColor(Type t) {
            return t == Type.CollectColor || t == Type.AllOneColor || t == Type.ColorCount;
        }

        private bool resetDelay() {
            timeFirstHit = 0;
            return false;
        }

        /// <summary>
        /// The first call records the time and returns false; later calls return true once delay
        /// seconds have passed. With delay 1 and a first hit at 10.0, a call at 10.5 returns false
        /// and a call at 11.0 returns true.
        /// </summary>
        private bool actionDelay(float delay) {
            float now = Time.time;
            if (timeFirstHit == 0) {
                timeFirstHit = now;
                return false;
            }
            return now - timeFirstHit >= delay;
        }

		/// <summary>
		/// Reports whether the goal is met right now; the delayed types only pass through repeated
		/// calls that keep the condition true.
		/// </summary>
		public bool check(GameController game) {
			Foam f = game.foam;

			switch (type) {
			case Type.BubbleCount:
            // Met when the foam has at most count cells left.
            if (f.cells.Count <= count) {
					return true;
				}
				break;

			case Type.ColorCount:
				int n = 0;
				for (int i=0,cnt=f.cells.Count; i < cnt; ++i) {
					var cell = f.cells[i];
					n += cell.color == color ? 1 : 0;
				}
				// Needs exactly count cells of the color, not at least that many.
				if (n == count) {
					return true;
				}
				break;

			case Type.CollectColor:
                // does not count cells that have matched
                var c = game.counters.getCount(color);
                if (c >= count) {
                    return true;
                }
                break;

			case Type.AllOneColor:
				for (int i=0,n2=f.cells.Count; i < n2; ++i) {
					if (f.cells[i].color != color) {
						return false;
                    }
                }
                // An empty foam does not count as all one color.
                return f.cells.Count > 0;

			case Type.SizeReduction:
                var m = game.ringInner;
                // Showing the inner ring is a side effect of every check for this goal type.
                m.gameObject.SetActive(true);
                // The foam must stay inside the ring's scaled outer edge for a full second; any
                // check outside it restarts the wait.
                if (f.sec.radius < m.outerScaled) {
                    return actionDelay(1);
                }
                return resetDelay();

			case Type.Survival:
				// Met once the toolbox has no current tool left.
				if (game.toolbox.toolCurrent == null) {
					return true;
				}
				break;

            case Type.NoDeflation:
                // Any matched cell restarts the timer. The goal passes once no match has been seen
                // for longer than the match-checking interval plus 0.1 seconds.
                bool isMatched = f.countMatchedCells() > 0;
                if (isMatched) {
                    timeFirstHit = Time.time;
                    return false;
                }
                // good if no matches for check + 0.1 seconds
                return (Time.time - timeFirstHit) > (game.intervalForMatchChecking + 0.1f);

            case Type.MarkersHappy:
                if (checkMarkersHappy(game)) {
                    return actionDelay(1);
                }
                return resetDelay();

            case Type.MarkersInOneCell:
                if (checkMarkersInOneCell(game)) {
                    return actionDelay(1);
                }
                return resetDelay();
			}
			return false;
		}

        /// <summary>
        /// An optimistic form of check with no delays, which treats cells already in a match as
        /// gone or collected. Example: with 12 cells, 3 of them matched, and count 9, BubbleCount
        /// gives 12 - 3 = 9 ≤ 9, so it is true.
        /// </summary>
        public bool likely(GameController game) {
            Foam f = game.foam;
            switch (type) {
            case Type.BubbleCount:
                int n = f.countMatchedCells();
                return f.cells.Count - n <= count;

            case Type.ColorCount:
                int n2 = 0;
                for (int i=0,cnt=f.cells.Count; i < cnt; ++i) {
                    var cell = f.cells[i];
                    // Only unmatched cells of the color count toward the exact total.
                    n2 += cell.color == color && cell.match == null ? 1 : 0;
                }
                return n2 == count;

            case Type.CollectColor:
                int n3 = game.counters.getCount(color) +
                        f.countMatchedCells(color);
                return n3 >= count;

            case Type.AllOneColor:
                for (int i=0,cnt=f.cells.Count; i < cnt; ++i) {
                    var cell = f.cells[i];
                    if (cell.color != color && cell.match == null) {
                        return false;
                    }
                }
                return f.cells.Count > 0;

            case Type.SizeReduction:
                var p = game.ringInner;
                // Allows 0.1 of slack beyond the ring edge that check requires.
                return f.sec.radius < p.outerScaled + .1f;

            case Type.Survival:
                // True when at most one move is left.
                return game.toolbox.countMoves <= 1;

            case Type.NoDeflation:
                return f.countMatchedCells() == 0;

            case Type.MarkersHappy:
                return checkMarkersHappy(game);

            case Type.MarkersInOneCell:
                return checkMarkersInOneCell(game);
            }
            return false;
        }

        /// <summary>
        /// Predators never become happy, so they are skipped. No markers gives false, while markers
        /// that are all predators give true.
        /// </summary>
        private bool checkMarkersHappy(GameController game) {
            int n = game.countMarkers;
            if (n == 0) {
                return false;
            }
            // all happy? well, minus predators (since they can never be 'happy')
            for (int i=0; i < n; ++i) {
                var m = game.getMarker(i);
                if (!m.happy && !(m.componentWithAI is AI_Predator)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only markers with AI_Star are considered. The first star's cell becomes the reference,
        /// and any star in another cell fails the check; with no stars the result is false.
        /// </summary>
        private bool checkMarkersInOneCell(GameController game) {
            int n = game.countMarkers;
            Foam.Cell oneCell = null;
            for (int i=0; i < n; ++i) {
                var m = game.getMarker(i);
                if (m.componentWithAI is AI_Star) {
                    if (oneCell == null) {
                        oneCell = m.cell;
                    }
                    if (m.cell != oneCell) {
                        return false;
                    }
                }
            }
            // do they all exist in a cell? (handle error condition: no markers)
            if (oneCell == null) {
                return false;
            }
            return true;
        }
    }

    // async thumbnail loader

    public class AsyncThumbnail {
        /// <summary>
        /// Callback given the loaded sprite, or null when no image could be found or the load was
        /// abandoned.
        /// </summary>
        public delegate void OnLoaded(Sprite thumb);
        string nameToLoad;
        Sprite sprite;
        /// <summary>
        /// Number of outstanding retain calls; release destroys the sprite when this reaches zero.
        /// </summary>
        int refCount;
        ResourceRequest request;
        string colorsetID;

        public AsyncThumbnail(string nameOfPuzzle, string colorset) {
            nameToLoad = nameOfPuzzle;
            colorsetID = colorset;
        }

        public int rc { get { return refCount; } }

        public override string ToString () {
            return "Thumbnail " + nameToLoad + "_" + colorsetID;
        }

        public void retain() {
            ++refCount;
        }

        /// <summary>
        /// Decrements the count and, at zero or when force is set, destroys the sprite and its
        /// texture and clears request. Clearing request also ends any load in progress, because the
        /// loader rechecks request after each wait and then reports null.
        /// </summary>
        public void release(bool force=false) {
            if (force || --refCount == 0) {
                if (sprite) {
                    GameObject.DestroyImmediate(sprite.texture);
                    GameObject.DestroyImmediate(sprite);
                    sprite = null;
                }
                request = null;
            }
        }

        /// <summary>
        /// A cached sprite is returned synchronously; otherwise loading runs as a coroutine on the
        /// client.
        /// </summary>
        public void loadAsync(MonoBehaviour client, OnLoaded onLoaded) {
            if (sprite != null) {
                onLoaded(sprite);
                return;
            }
            client.StartCoroutine(doAsyncLoad(onLoaded));
        }

        IEnumerator doAsyncLoad(OnLoaded onLoaded) {
            // A load is already running, so this call waits until it produces a sprite or is
            // cleared, then passes on whatever it got, possibly null.
            if (request != null) {
                while (sprite == null && request != null) {
                    yield return null;
                }
                onLoaded(sprite);
                yield break;
            }

            if (sprite != null) {
                GameObject.DestroyImmediate(sprite.texture);
                GameObject.DestroyImmediate(sprite);
                sprite = null;
            }

            // The color image is named name_colorset and its alpha image name_A; both requests
            // start together so they can load in parallel.
            request = Resources.LoadAsync<TextAsset>(nameToLoad + "_" + colorsetID);
            var requestAlpha = Resources.LoadAsync<TextAsset>(nameToLoad + "_A");
            if (!request.isDone) {
                yield return request;
            }

            if (request != null) {
                var asset = request.asset as TextAsset;
                // no colorset?
                if (asset == null) {
                    // Falls back to a single image named only after the puzzle, with no separate
                    // alpha.
                    request = Resources.LoadAsync<TextAsset>(nameToLoad);
                    if (!request.isDone) {
                        yield return request;
                    }

                    if (request != null) {
                        asset = request.asset as TextAsset;
                        // no thumbnail
                        if (asset != null) {
                            sprite = UIUtility.SpriteFromImage(asset.bytes, true, 100f);
                            sprite.name = asset.name;
                            request = null;

                            onLoaded(sprite);
                            yield break;
                        }
                    }
                    // Clearing request here also releases any other caller waiting on this load.
                    request = null;

                    // use colorblind icon instead
                    onLoaded(null);
                    yield break;
                }

                // The color bytes are kept so they can be combined with the alpha bytes into one
                // sprite.
                var jpgForRGB = asset.bytes;
                if (!requestAlpha.isDone) {
                    yield return requestAlpha;
                }
                // Rechecked because release may have cleared request while the alpha image was
                // loading.
                if (request != null) {
                    asset = requestAlpha.asset as TextAsset;
                    if (asset != null) {
                        sprite = UIUtility.SpriteFromImage(jpgForRGB, asset.bytes, true, 100f);
                        sprite.name = asset.name;
                        request = null;
                        onLoaded(sprite);
                        yield break;
                    }
                }
            }
            // Reached when the load was released partway through or the alpha image is missing.
            onLoaded(null);
        }
    }
}
