// Stand-in for the Unity engine: Time as a deterministic clock advanced by EngineLoop.
namespace UnityEngine
{
	public sealed class Time
	{
		internal static double s_Time, s_Unscaled, s_FixedTime;
		internal static float s_Delta, s_UnscaledDelta, s_Smooth;
		internal static bool s_InFixed;
		static float s_TimeScale = 1f;

		public static float time { get { return (float)(s_InFixed ? s_FixedTime : s_Time); } }
		public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_Delta; } }
		public static float unscaledTime { get { return (float)s_Unscaled; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDelta; } }
		/// <summary>
		/// Follows the frame clock, so it stays the same within a frame, while Unity's keeps
		/// advancing with real time.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)s_Unscaled; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float smoothDeltaTime { get { return s_Smooth; } }
		public static int frameCount { get; internal set; }
		public static float timeScale {
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		internal static void BeginFrame(float dt) {
			frameCount++;
			s_UnscaledDelta = dt;
			s_Unscaled += dt;
			s_Delta = dt * s_TimeScale;
			s_Time += s_Delta;
			s_Smooth = frameCount == 1 ? s_Delta : s_Smooth + (s_Delta - s_Smooth) * 0.2f;
		}
	}
}
