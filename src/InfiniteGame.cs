/*
 * Tracks a move pool that refills at one move per 540 s, up to 20, plus extra moves that go beyond
 * the cap. The only timing state is ticksAtFullMoves, the moment on UnbiasedTime's clock when the
 * pool is full, and every count and timer is derived from the distance to it. ticksReference
 * mirrors that moment on the DateTime.UtcNow clock: Validate refreshes it, and UseReferenceTime
 * rebuilds the deadline from it.
 */
using System;
using System.Runtime.Serialization;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[Serializable]
public class InfiniteGame
{
	public const int movesWhenFull = 20;
	private const int secondsPerMoveRecharge = 60 * 9;

	private const long TICKS_PER_MS = 10000;

	[SerializeField]
	private ObscuredLong ticksAtFullMoves = 0;

	[SerializeField, OptionalField]
	private ObscuredLong ticksReference = 0;

	[SerializeField]
	private ObscuredInt extraMoves = 0;

	public void Validate()
	{
		long timeRightNow = DateTime.UtcNow.Ticks;
		DateTime unbiasedRightNow = UnbiasedTime.Instance.UtcNow;
		
		// limit grow to 3 hours
		long maxReasonableTime = unbiasedRightNow.AddSeconds(3 * 3600d).Ticks;
		// A full refill takes 20 × 540 s = 3 hours, so a deadline further ahead than that is
		// clamped.
		if (ticksAtFullMoves > maxReasonableTime)
		{
			ticksAtFullMoves = maxReasonableTime;
		}

		// A deadline of 0 means never set and is kept as 0.
		ticksReference = (ticksAtFullMoves <= 0) ? 0 : timeRightNow + (ticksAtFullMoves - unbiasedRightNow.Ticks);
	}

	public void UseReferenceTime()
	{
		ticksAtFullMoves = UnbiasedTime.Instance.UtcNow.Ticks + ((long)ticksReference - DateTime.UtcNow.Ticks);
	}

	public int remainingMoves
	{
		get
		{
			DateTime unbiasedRightNow = UnbiasedTime.Instance.UtcNow;
			long ticksLeft = ticksAtFullMoves - unbiasedRightNow.Ticks;
			// Long division truncates to whole milliseconds before the float conversion. Example:
			// 90 minutes left gives 5,400,000 ms, so fraction = 1 − 5.4e6/10.8e6 = 0.5, which is
			// 10 moves plus extraMoves. A past deadline goes negative and is clamped to 20.
			float msLeft = ticksLeft / TICKS_PER_MS; // clamped in realtime ~[0; 3 hours * 1000)
			float fraction = 1 - msLeft / (secondsPerMoveRecharge * movesWhenFull * 1000f);
			fraction = Mathf.Clamp01(fraction);
			return (int)(fraction * movesWhenFull) + extraMoves;
		}
	}

	public float secondsToNextMove
	{
		get
		{
			DateTime unbiasedRightNow = UnbiasedTime.Instance.UtcNow;
			float msLeft = (ticksAtFullMoves - unbiasedRightNow.Ticks) / TICKS_PER_MS; // clamped in realtime ~[0; 3 hours * 1000)
			// Example: 1000 s left gives 1.85 recharges, and the fractional 0.85 × 540 = 459 s to
			// the next move. A past deadline gives 0.
			float fraction = msLeft * 0.001f / secondsPerMoveRecharge;
			fraction = Mathf.Clamp(fraction, 0f, movesWhenFull);
			return (fraction - Mathf.Floor(fraction)) * secondsPerMoveRecharge;
		}
	}

	public float secondsToFullMoves
	{
		get
		{
			DateTime unbiasedRightNow = UnbiasedTime.Instance.UtcNow;
			float msLeft = (ticksAtFullMoves - unbiasedRightNow.Ticks) / TICKS_PER_MS; // clamped in realtime ~[0; 3 hours * 1000)
			return msLeft * 0.001f;
		}
	}

	public void AdjustMoves(int amount)
	{
		// Applies one move per step. Extra moves absorb changes first, and a grant while the pool
		// is full becomes an extra move.
		int sign = (amount < 1) ? -1 : 1;
		while (amount != 0)
		{
			amount -= sign;
			if (extraMoves > 0)
			{
				extraMoves += sign;
			}
			else if (sign > 0 && remainingMoves >= movesWhenFull)
			{
				extraMoves++;
			}
			else
			{
				// Each move shifts the deadline by 540 s, earlier for a grant and later for a
				// spend. Clamping to now first keeps idle time after filling from being banked.
				long timeRightNow = UnbiasedTime.Instance.UtcNow.Ticks;
				if (ticksAtFullMoves < timeRightNow)
				{
					ticksAtFullMoves = timeRightNow;
				}
				ticksAtFullMoves -= sign * secondsPerMoveRecharge * TICKS_PER_MS * 1000;
				if (ticksAtFullMoves < timeRightNow)
				{
					ticksAtFullMoves = timeRightNow;
				}
				// Keeps the wall-clock mirror in step with the new deadline.
				ticksReference = DateTime.UtcNow.Ticks + ((long)ticksAtFullMoves - timeRightNow);
			}
		}
	}
}
