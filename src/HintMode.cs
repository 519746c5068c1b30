/// <summary>
/// Enumerates four hint modes with explicit values zero through three.
/// </summary>
public enum HintMode {
	Sequential = 0,
	Tutorial = 1,
	FastRun = 2,
	FastRunAll = 3
}
