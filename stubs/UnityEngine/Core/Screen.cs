// Stand-in for the Unity engine: Screen (1080x1920 portrait unless the host sets it), Cursor, IMGUI Event.
namespace UnityEngine
{
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public sealed class Screen
	{
		static int s_Width = 1080, s_Height = 1920;

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
		public static float dpi { get; set; } = 420f;
		public static bool fullScreen { get; set; } = true;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static Resolution currentResolution { get { return new Resolution { width = s_Width, height = s_Height, refreshRate = 60 }; } }
		public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
	}

	public class Cursor
	{
		public static bool visible { get; set; } = true;
	}

	public sealed class Event
	{
		public Vector2 mousePosition;
		// IMGUI coordinates: origin at the top left.
		public static Event current {
			// Always a new event carrying only the mouse position and never null, whereas in Unity
			// Event.current is null outside OnGUI.
			get { var m = Input.mousePosition; return new Event { mousePosition = new Vector2(m.x, Screen.height - m.y) }; }
		}
	}
}
