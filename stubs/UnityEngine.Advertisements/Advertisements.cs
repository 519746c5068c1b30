// Stand-in for Unity Ads: the game names this namespace in two usings and calls nothing from it.
namespace UnityEngine.Advertisements
{
	internal static class NamespaceMarker
	{
	}
}
