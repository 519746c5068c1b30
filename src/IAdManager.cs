/*
 * Contract for requesting, checking readiness of, and playing ad placements, plus a debugger.
 */
using UnityEngine;

interface IAdManager
{
	bool Request (AdPlacement ad);
	bool isReadyToPlay (AdPlacement ad);
	
	void Play ( AdPlacement ad, AdManager.OnAdComplete onComplete );
	void ShowDebugger ();
}
