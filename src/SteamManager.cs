/*
 * Empty component; DisallowMultipleComponent allows only one per GameObject.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour 
{
}
