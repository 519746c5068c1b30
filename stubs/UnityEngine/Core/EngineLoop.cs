// Stand-in for the Unity engine: the frame loop the host drives (one Step is one frame).
using System;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public static void Step(float dt) {
			Time.BeginFrame(dt);
			Input.BeginFrame();
			AsyncOperation.UpdateAll();
			Lifecycle.RunStarts();
			while (Time.fixedDeltaTime > 0f && Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-6) {
				Time.s_FixedTime += Time.fixedDeltaTime;
				Time.s_InFixed = true;
				try {
					Lifecycle.Tick(Lifecycle.Phase.Fixed);
					Rigidbody2D.Simulate(Time.fixedDeltaTime);
					CoroutineRunner.ResumeFixed();
				} finally {
					Time.s_InFixed = false;
				}
				Lifecycle.RunStarts();
			}
			Lifecycle.Tick(Lifecycle.Phase.Update);
			CoroutineRunner.ResumeUpdate();
			Lifecycle.RunStarts();
			Lifecycle.Tick(Lifecycle.Phase.Late);
			Invoker.Run();
			Object.ProcessDestroyQueue();
			CoroutineRunner.ResumeEndOfFrame();
			Object.ProcessDestroyQueue();
		}

		public static void Run(float seconds, float dt = 1f / 60f) {
			int frames = (int)Math.Round(seconds / dt);
			for (int i = 0; i < frames; i++) Step(dt);
		}

		// Host side: the application messages Unity sends when the app is paused, resumed or quit.
		public static void SendApplicationPause(bool paused) { Lifecycle.SendApplicationMessage(false, paused); }
		public static void Quit() {
			Lifecycle.SendApplicationMessage(false, true);
			Lifecycle.SendApplicationMessage(true, false);
			PlayerPrefs.Save();
		}
	}
}
