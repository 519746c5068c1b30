// Stand-in for the BlurBehind image effect: a component that can be switched on and off; nothing is drawn.
using UnityEngine;

public class BlurBehind : MonoBehaviour
{
}
