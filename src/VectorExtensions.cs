// The files that say `using VectorExtensions;` need this namespace to exist; Vector2Extensions
// itself is global, so it is also reached where only `using UnityEngine;` stands.
namespace VectorExtensions
{
	static class NamespaceAnchor { }
}
