using UnityEngine;

public class UIAudioTrigger : UITriggerBase
{
	#if FABRIC_AUDIO
	[Fabric.FabricEvent]
	#endif
	public string eventName;
	[Tooltip("\"Play No Restart\" and \"AudioLoad\" requires a component name/path, not an event name.")]
	public Action action;
	public GameObject objectForEvent;
	public enum Action {
		Play,
		Stop,
		Pause, 
		Unpause,
		AdvanceSequence,
		ResetSequence,
		FadeIn,
		FadeOut,
		SwitchPreset,
		LoadAudio,
		UnloadAudio,
		PlayNoRestart,
	}

	protected override void DoPostEvent ()
	{
		if (!interactable)
			return;
		#if FABRIC_AUDIO
		var act = Fabric.EventAction.UnloadBank; // some action we don't use here
		var eName = eventName;
		switch (action) {
		case Action.Play: act = Fabric.EventAction.PlaySound; break;
		case Action.Stop: act = Fabric.EventAction.StopSound; break;
		case Action.Pause: act = Fabric.EventAction.PauseSound; break;
		case Action.Unpause: act = Fabric.EventAction.UnpauseSound; break;
		case Action.AdvanceSequence: act = Fabric.EventAction.SequenceStep; break;
		case Action.ResetSequence: act = Fabric.EventAction.SequenceReset; break;
		case Action.FadeIn: act = Fabric.EventAction.FadeInPlay; break;
		case Action.FadeOut: act = Fabric.EventAction.StopFadeOut; break;
		case Action.SwitchPreset: act = Fabric.EventAction.SwitchPreset; break;
		case Action.UnloadAudio: act = Fabric.EventAction.UnloadAudio; break;
		case Action.LoadAudio: {
			if (Fabric.FabricManager.Instance) {
				var groupComponent = Fabric.FabricManager.Instance.GetComponentByName(eventName) as Fabric.GroupComponent;
				if (groupComponent == null)
					return;
				var components = groupComponent.GetChildComponents();
				foreach (var cc in components) {
					var aComponent = cc as Fabric.AudioComponent;
					if (aComponent && aComponent.AudioClip.loadState != AudioDataLoadState.Loaded) {
						aComponent.AudioClip.LoadAudioData();
					}
				}
			}
			break;
		} 
		case Action.PlayNoRestart: {
			if (Fabric.FabricManager.Instance) {
				var aComponent = Fabric.FabricManager.Instance.GetComponentByName(eventName) as Fabric.AudioComponent;
				if (aComponent != null) {
					if (!aComponent.IsPlaying()) {
						var listener = aComponent.gameObject.GetComponent<Fabric.EventListener>();
						if (listener != null) {
							eName = listener._eventName;
							act = Fabric.EventAction.PlaySound;
						}
						else {
							aComponent.Play(objectForEvent);
						}
					}
				}
			}
			break;
		}
		}
		if (Fabric.EventManager.Instance && act != Fabric.EventAction.UnloadBank) {
			Fabric.EventManager.Instance.PostEvent(eName, act, objectForEvent);
		}
		#endif
	}
}
