// Stand-in for the Unity engine: Input fed by the host (mouse, touches, keys, buttons); down/up edges derived per frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	/// <summary>
	/// Unlike Unity's Touch, this struct carries only these five members; there is no
	/// deltaPosition, deltaTime, tapCount or radius.
	/// </summary>
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
		public float pressure { get; set; }
		public float maximumPossiblePressure { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
		Mouse0 = 323, Mouse1, Mouse2, Menu = 319
	}

	public sealed class Input
	{
		static Vector2 s_MousePos;
		static readonly bool[] s_MouseHeld = new bool[3], s_MouseNow = new bool[3], s_MousePrev = new bool[3];
		static Vector2 s_ScrollSet, s_Scroll;
		static readonly HashSet<KeyCode> s_KeysHeld = new HashSet<KeyCode>(), s_KeysNow = new HashSet<KeyCode>(), s_KeysPrev = new HashSet<KeyCode>();
		static readonly HashSet<string> s_ButtonsHeld = new HashSet<string>(), s_ButtonsNow = new HashSet<string>(), s_ButtonsPrev = new HashSet<string>();
		static Touch[] s_TouchesSet = new Touch[0], s_Touches = new Touch[0];

		// Host side ---------------------------------------------------------------------------------
		public static void SetMouse(Vector2 screenPos, bool held, int button = 0) { s_MousePos = screenPos; s_MouseHeld[button] = held; }
		public static void SetScroll(Vector2 delta) { s_ScrollSet = delta; }
		public static void SetKey(KeyCode key, bool held) { if (held) s_KeysHeld.Add(key); else s_KeysHeld.Remove(key); }
		public static void SetButton(string name, bool held) { if (held) s_ButtonsHeld.Add(name); else s_ButtonsHeld.Remove(name); }
		public static void SetTouches(Touch[] touches) { s_TouchesSet = touches ?? new Touch[0]; }

		internal static void BeginFrame() {
			for (int i = 0; i < 3; i++) { s_MousePrev[i] = s_MouseNow[i]; s_MouseNow[i] = s_MouseHeld[i]; }
			s_Scroll = s_ScrollSet;
			s_ScrollSet = Vector2.zero;
			Copy(s_KeysNow, s_KeysPrev); Copy(s_KeysHeld, s_KeysNow);
			Copy(s_ButtonsNow, s_ButtonsPrev); Copy(s_ButtonsHeld, s_ButtonsNow);
			s_Touches = s_TouchesSet;
			// A touch that began goes on as stationary; one that ended is gone by the next frame.
			var next = new List<Touch>();
			foreach (var t in s_Touches) {
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
				var n = t;
				n.phase = TouchPhase.Stationary;
				next.Add(n);
			}
			s_TouchesSet = next.ToArray();
		}

		static void Copy<T>(HashSet<T> from, HashSet<T> to) { to.Clear(); to.UnionWith(from); }

		// Game side ---------------------------------------------------------------------------------
		public static Vector3 mousePosition { get { return new Vector3(s_MousePos.x, s_MousePos.y, 0f); } }
		public static Vector2 mouseScrollDelta { get { return s_Scroll; } }
		public static bool GetMouseButton(int button) { return button >= 0 && button < 3 && s_MouseNow[button]; }
		public static bool GetMouseButtonDown(int button) { return button >= 0 && button < 3 && s_MouseNow[button] && !s_MousePrev[button]; }
		public static bool GetMouseButtonUp(int button) { return button >= 0 && button < 3 && !s_MouseNow[button] && s_MousePrev[button]; }

		public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
		public static int touchCount { get { return s_Touches.Length; } }
		public static Touch GetTouch(int index) { return s_Touches[index]; }
		/// <summary>
		/// Always true here, whatever the host; Unity reports whether the device actually supports
		/// touch.
		/// </summary>
		public static bool touchSupported { get { return true; } }
		/// <summary>
		/// A plain stored flag that nothing in this stub reads, whereas in Unity it changes how the
		/// Android back button behaves.
		/// </summary>
		public static bool backButtonLeavesApp { get; set; }

		public static bool GetKey(KeyCode key) { return s_KeysNow.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_KeysNow.Contains(key) && !s_KeysPrev.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !s_KeysNow.Contains(key) && s_KeysPrev.Contains(key); }

		// The input manager's buttons: Cancel is also Escape (the Android back key), Submit also Return/Space.
		static bool Button(HashSet<string> buttons, HashSet<KeyCode> keys, string name) {
			if (buttons.Contains(name)) return true;
			if (name == "Cancel") return keys.Contains(KeyCode.Escape);
			if (name == "Submit") return keys.Contains(KeyCode.Return) || keys.Contains(KeyCode.KeypadEnter) || keys.Contains(KeyCode.Space);
			return false;
		}
		/// <summary>
		/// A button name that is neither set by the host nor Cancel or Submit just gives false
		/// here, while Unity throws an ArgumentException for a button that is not set up in the
		/// input manager.
		/// </summary>
		public static bool GetButtonDown(string buttonName) { return Button(s_ButtonsNow, s_KeysNow, buttonName) && !Button(s_ButtonsPrev, s_KeysPrev, buttonName); }
	}
}
