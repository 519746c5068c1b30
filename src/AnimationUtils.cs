/*
 * Helpers for animation: an Animator state check and a damped spring step.
 */
using UnityEngine;

public static class AnimationUtils
{
	public static bool isPlaying(this Animator anim, string stateName, int layerIndex = 0)
	{
		// An inactive or disabled animator reports false before its state info is read.
		if(anim.gameObject.activeInHierarchy == false || anim.enabled == false)
		{
			return false;
		}
		return anim.GetCurrentAnimatorStateInfo(layerIndex).IsName(stateName);
	}

	/// <summary>
	/// One implicit (backward) Euler step of a damped spring toward xtarget, solved with Cramer's
	/// rule; v is updated in place, and the new position is returned.
	/// </summary>
	public static float Spring(float x, ref float v, float xtarget, float zeta, float omega, float h)
	{
        float f = 1.0f + 2.0f*h*zeta*omega;     
        float oo = omega*omega;     
        float hoo = h*oo;       
        float hhoo = h*hoo;     
        float detInv = 1.0f/(f + hhoo);     
        float detX = f*x + h*v + hhoo*xtarget;      
        float detV = v + hoo*(xtarget-x);       
        v = detV*detInv;        
        return detX*detInv;
	}		
}
