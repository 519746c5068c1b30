/*
 * Stores one level's player record: wins, tries, skip and ownership flags, best time and moves
 * left, plus non-serialized session state for hints and bonus offers. The implicit bool conversion
 * lets callers write "if (progress)" as a null test.
 */
using UnityEngine;

[ System.Serializable ]
public class LevelProgress {

    public int wins;
    public int tries;
    [System.NonSerialized]
    public int hints;
    public bool skipped;
    public bool owned;

    public bool frugal;

    // Min time required to complete level
    public float timeBest;

    public int movesRemain = -1;

    // Bonus offer made this level
    [System.NonSerialized]
    public BonusOffer offerMade;

    [System.NonSerialized]
    public float offerTime = MIN_TIME;
    /// <summary>
    /// A large negative default for offerTime.
    /// </summary>
    const float MIN_TIME = -1e8f;

    public static implicit operator bool(LevelProgress me) {
        return me != null;
    }

    public bool hasBeenPassed {
        get { return wins > 0 || skipped; }
    }
}
