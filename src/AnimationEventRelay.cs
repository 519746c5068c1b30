/*
 * Forwards an animation event to the UnityEvent event0 set in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimationEventRelay : MonoBehaviour
{
	public UnityEvent event0;
	
	public void RelayEvent()
	{
		event0.Invoke();
	}
}
