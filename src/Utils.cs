public static class Utils
{
	/// <summary>
	/// False in the editor and in development builds.
	/// </summary>
	public static bool inProductionBuild
	{
		get {
#if UNITY_EDITOR || DEVELOPMENT_BUILD
			return false;
#else
			return true;
#endif
		}
	}
}
