/*
 * Bit flags, so bonus offers combine in one value; None is zero.
 */
using UnityEngine;

[System.Flags]
public enum BonusOffer {
	None = 0x00,
	ExtraMoves = 0x01,
	ExpandBorder = 0x02,
	StartWild = 0x04,
	BiggerGoal = 0x08,
	Shuffle = 0x10
}
