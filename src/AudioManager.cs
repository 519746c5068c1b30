using UnityEngine;
using Fabric;

[DisallowMultipleComponent]
public class AudioManager : MonoBehaviour {
	
	public UnityEngine.Audio.AudioMixer mixer;

	public static float defaultMusicVolume {get; private set;}
	public static float defaultSoundsVolume {get; private set;}

	public void captureDefaults(){
		float musicVolume;
		mixer.GetFloat("volumeMusic",out musicVolume);
		float soundsVolume;
		mixer.GetFloat("volumeEffects",out soundsVolume);
		
		// Stores the mixer's starting levels in the same 24·log10 scale used by Update.
		defaultMusicVolume	= convertDecibelToLinear(musicVolume);
		defaultSoundsVolume	= convertDecibelToLinear(soundsVolume);
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		//Because using a linear fader on Audio sounds incredibly ew, especially 54db at first, I have to do my own conversions:
		float audioMusicVolume		= convertLinearToDecibel(Profile.current.volumeMusic);
		float audioSoundsVolume		= convertLinearToDecibel(Profile.current.volumeSounds);
		
		mixer.SetFloat("volumeMusic",audioMusicVolume);
		// A single sound volume drives the stinger, effects and wild-effects groups.
		mixer.SetFloat("volumeStingers",audioSoundsVolume);
		mixer.SetFloat("volumeEffects",audioSoundsVolume);
		mixer.SetFloat("volumeWildFX",audioSoundsVolume);
	}
	
	float convertLinearToDecibel(float linear){
		// Silence maps to -144 dB to avoid log10(0); for example 0.5 gives about -7.2 dB.
		return (linear == 0) ? -144 : 24.0f * Mathf.Log10(linear);
	}
	
	float convertDecibelToLinear(float dB) {
		float linear = Mathf.Pow(10.0f, dB / 24.0f);
		return linear;
	}
}
