/// <summary>
/// Four pressure modes, numbered implicitly from zero, so the default value is Off.
/// </summary>
public enum TweakPressure {
	Off,
	RandomNetZero,
	RandomGrow,
	ReduceOuter
}
