/*
 * An empty component, allowed once per GameObject, deriving from Singleton<KartridgeManager>.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class KartridgeManager : Singleton<KartridgeManager>
{
}
