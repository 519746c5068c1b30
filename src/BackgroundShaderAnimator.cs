using UnityEngine;

// This script passes the current time to a shader for use in time-based movement.
// Any project-global shader that wants to animate can use the float "_UnscaledTime".
public class BackgroundShaderAnimator : MonoBehaviour {

	private int idUnscaledTime;
	public bool useUnscaledTime = true;

	void Update () {

		// The property ID is cached on first use. A zero ID means it has not been looked up yet.
		if (idUnscaledTime == 0) {
			idUnscaledTime 	= Shader.PropertyToID ("_UnscaledTime");
		}
		// Unscaled time keeps shaders moving while Time.timeScale is 0.
		Shader.SetGlobalFloat (idUnscaledTime, useUnscaledTime ? Time.unscaledTime : Time.time);
	}
}
