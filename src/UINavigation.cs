// LevelSolvedController.cs says `using UINavigation;` but uses nothing from it; the namespace only
// has to exist.
namespace UINavigation
{
	static class NamespaceAnchor { }
}
