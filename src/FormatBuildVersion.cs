/// <summary>
/// The build's version as major.minor.build, sent with analytics events; worked out once.
/// </summary>
public static class FormatBuildVersion
{
	public static readonly string cached = typeof(FormatBuildVersion).Assembly.GetName().Version.ToString(3);
}
