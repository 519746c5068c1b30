/*
 * Gives the particle systems on this object and its children one shared random seed at each
 * enable, then plays this object's system.
 */
using UnityEngine;
using System;

public class ParticleSeedSpreader : MonoBehaviour
{
	void OnEnable()
	{
		uint randomSeed = (uint)UnityEngine.Random.Range(0, int.MaxValue);

		ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();
		foreach(var particleSystem in particleSystems) {
			particleSystem.randomSeed = randomSeed;
		}
		GetComponent<ParticleSystem>().Play();
	}
}
