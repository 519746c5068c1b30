/// <summary>
/// Bit flags for map parts; PuzzlesAndGates combines two, All sets eight bits.
/// </summary>
[System.Flags]
public enum MapPart {
	Puzzles = 0x01,
	Gates = 0x02,
	PuzzlesAndGates = Puzzles|Gates,
	Lines = 0x04,
	Concepts = 0x08,
	All = 0xFF
}
