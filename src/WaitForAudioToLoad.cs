using UnityEngine;

/// <summary>
/// Yielded after the audio scene loads: keeps waiting until Fabric reports itself initialised,
/// its banks loaded.
/// </summary>
public class WaitForAudioToLoad : CustomYieldInstruction
{
	public override bool keepWaiting
	{
		get { return !Fabric.FabricManager.IsInitialised(); }
	}
}
