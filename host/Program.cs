// The start: does the engine's part. Loads a scene through its builder, runs the frame loop and takes
// the player's input as typed commands, one a line, from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Drives the engine from a command script. Main prepares the data folder, registers the scenes and
/// loads one, then passes each trimmed line of standard input to Run until a quit. Run turns the
/// words of a line into synthetic touches, mouse buttons, keys, scroll or pause events. Each of
/// these is followed by at least one EngineLoop step, so the scene sees it on a real frame. The
/// show and foam commands print the live hierarchy or the game's foam state to the given writer
/// instead.
/// </summary>
public static class Program
{
	/// <summary>
	/// Length of one engine step, 1/60 s. Press divides seconds by it to get a step count: a 0.5 s
	/// hold gives RoundToInt(0.5 * 60) = 30 steps.
	/// </summary>
	const float frame = 1f / 60f;
	/// <summary>
	/// Set by the pause command. The notify command clears it and sends the matching resume, so a
	/// resume is sent only after a pause.
	/// </summary>
	static bool paused;

	public static int Main(string[] args)
	{
		// Defaults used when no option is given: save data under ./save, start in the Intro scene.
		string data = "save", scene = "Intro";
		// Options are read as name/value pairs. Any name other than --data or --scene stops the
		// program with exit code 2 before anything loads.
		for (int i = 0; i + 1 < args.Length; i += 2) {
			if (args[i] == "--data") data = args[i + 1];
			else if (args[i] == "--scene") scene = args[i + 1];
			else { Console.WriteLine("unknown option " + args[i]); return 2; }
		}
		// The folder must exist before the engine writes there. The full path makes a relative
		// --data resolve against the starting directory.
		Directory.CreateDirectory(data);
		Application.SetPersistentDataPath(Path.GetFullPath(data));
		// Scenes are registered by name before LoadScene asks for one.
		Scenes.RegisterAll();
		SceneManager.LoadScene(scene);
		// One step lets the loaded scene run its first frame before any command is read.
		EngineLoop.Step(frame);

		string line;
		// The loop ends on a quit requested by the game, on end of input, or when Run returns
		// false for the quit command.
		while (!Application.quitRequested && (line = Console.ReadLine()) != null) {
			if (!Run(line.Trim(), Console.Out)) break;
		}
		EngineLoop.Quit();
		return 0;
	}

	/// Runs one command; false when the command was quit.
	public static bool Run(string line, TextWriter output)
	{
		// Empty entries are dropped, so runs of spaces act as one separator and a blank line does
		// nothing.
		string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return true;
		// tap, hold and drag press the right or middle mouse button instead when their last word says so.
		int button = 0;
		// For example, "tap 100 200 right" sets button 1 and drops the last word, leaving the two
		// coordinates for the tap case.
		if (w[0] is "tap" or "hold" or "drag" && w[^1] is "right" or "middle") {
			button = w[^1] == "right" ? 1 : 2;
			Array.Resize(ref w, w.Length - 1);
		}
		// One slot per argument word. A single word that fails to parse makes numeric false, which
		// stops every guarded numeric case from matching.
		float[] n = new float[w.Length - 1];
		bool numeric = true;
		for (int i = 1; i < w.Length; i++)
			numeric &= float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out n[i - 1]);

		switch (w[0]) {
		case "quit":
			return false;
		// A case whose when-guard fails falls through to default and is reported as malformed,
		// e.g. "wait" with no number.
		case "wait" when numeric && n.Length == 1:
			EngineLoop.Run(n[0], frame);
			break;
		case "tap" when numeric && n.Length == 2:
			// A tap is a press with zero seconds. Press still gives it one stationary frame,
			// because its step count is at least 1.
			Press(new Vector2(n[0], n[1]), new Vector2(n[0], n[1]), 0, button);
			break;
		case "hold" when numeric && n.Length == 3:
			Press(new Vector2(n[0], n[1]), new Vector2(n[0], n[1]), n[2], button);
			break;
		case "drag" when numeric && n.Length == 4:
			// A drag always takes 0.5 s, i.e. 30 moved frames from the first point to the second.
			Press(new Vector2(n[0], n[1]), new Vector2(n[2], n[3]), 0.5f, button);
			break;
		case "scroll" when numeric && n.Length == 3:
			// The pointer is moved to the scroll point without a button held. The scroll delta is
			// then set for exactly one frame and cleared on the next.
			Input.SetMouse(new Vector2(n[0], n[1]), false);
			Input.SetScroll(new Vector2(0, n[2]));
			EngineLoop.Step(frame);
			Input.SetScroll(Vector2.zero);
			EngineLoop.Step(frame);
			break;
		case "pause":
			paused = true;
			EngineLoop.SendApplicationPause(true);
			break;
		case "key" when w.Length == 2:
			Key(w[1], output);
			break;
		case "click" when w.Length >= 2:
			// Everything after the first space is the path, so object names containing spaces
			// still work.
			Click(line.Substring(line.IndexOf(' ') + 1).Trim(), output);
			break;
		case "show":
			// With no argument, null selects every root of every loaded scene.
			Show(w.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : null, output);
			break;
		case "foam":
			ShowFoam(output);
			break;
		case "notify":
			output.WriteLine(VoxelBusters.NativePlugins.NotificationService.DeliverFirst() ? "notification delivered" : "no notification scheduled");
			// The assignment passes false and clears the flag in one expression; nothing is sent
			// if no pause came before.
			if (paused) EngineLoop.SendApplicationPause(paused = false);
			EngineLoop.Step(frame);
			break;
		default:
			output.WriteLine("unknown or malformed command: " + line);
			break;
		}
		return true;
	}

	/// A touch (and the mouse the engine derives from it), or another mouse button alone, from a to b,
	/// held for the given seconds.
	static void Press(Vector2 a, Vector2 b, float seconds, int button)
	{
		// Number of in-between frames, at least 1, e.g. hold 1 s gives 60.
		int steps = Mathf.Max(1, Mathf.RoundToInt(seconds / frame));
		Touch(a, TouchPhase.Began, true, button);
		EngineLoop.Step(frame);
		for (int i = 1; i <= steps; i++) {
			Vector2 p = Vector2.Lerp(a, b, (float)i / steps);
			// At step i the point is i/steps of the way from a to b, so the last step lands
			// exactly on b. An unmoved press reports Stationary instead of Moved.
			Touch(p, a == b ? TouchPhase.Stationary : TouchPhase.Moved, true, button);
			EngineLoop.Step(frame);
		}
		Touch(b, TouchPhase.Ended, false, button);
		EngineLoop.Step(frame);
		// The touch list is emptied one frame after Ended, so the following frame sees no finger
		// at all.
		Input.SetTouches(new UnityEngine.Touch[0]);
		EngineLoop.Step(frame);
	}

	static void Touch(Vector2 p, TouchPhase phase, bool held, int button)
	{
		var t = new UnityEngine.Touch { position = p, phase = phase, fingerId = 0, pressure = 1, maximumPossiblePressure = 1 };
		// Only the primary button produces a touch. Right and middle presses move and press the
		// mouse alone.
		if (button == 0) Input.SetTouches(new[] { t });
		Input.SetMouse(p, held, button);
	}

	/// Presses the keys or buttons of NAME (several joined with +, e.g. LeftCommand+S) together, then releases them.
	static void Key(string name, TextWriter output)
	{
		// For example, "LeftCommand+S" holds both keys for one frame and releases both on the
		// next.
		string[] names = name.Split('+');
		foreach (string n in names) Hold(n, true);
		EngineLoop.Step(frame);
		foreach (string n in names) Hold(n, false);
		EngineLoop.Step(frame);
	}

	static void Hold(string name, bool held)
	{
		// Names are matched to KeyCode ignoring case. Any other name is treated as a named input
		// button.
		if (Enum.TryParse(name, true, out KeyCode code)) Input.SetKey(code, held);
		else Input.SetButton(name, held);
	}

	static void Click(string path, TextWriter output)
	{
		GameObject go = GameObject.Find(path);
		// Inactive objects are refused even when Find reaches them by path.
		if (!go || !go.activeInHierarchy) { output.WriteLine("no active object at " + path); return; }
		var data = new PointerEventData(EventSystem.current);
		// The click goes to the first object from go upward through its parents that handles it.
		// The message is printed when none does.
		if (!ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler))
			output.WriteLine("nothing to click at " + path);
		EngineLoop.Step(frame);
	}

	static void Show(string path, TextWriter output)
	{
		var roots = new List<Transform>();
		if (path != null) {
			GameObject go = GameObject.Find(path);
			if (!go) { output.WriteLine("no object at " + path); return; }
			roots.Add(go.transform);
		}
		else {
			for (int i = 0; i < SceneManager.sceneCount; i++)
				foreach (GameObject go in SceneManager.GetSceneAt(i).GetRootGameObjects()) roots.Add(go.transform);
		}
		foreach (Transform t in roots) Show(t, 0, output);
	}

	static void Show(Transform t, int depth, TextWriter output)
	{
		// An inactive object hides its whole subtree, children included.
		if (!t.gameObject.activeInHierarchy) return;
		var sb = new StringBuilder();
		// Two spaces of indent per depth, e.g. a grandchild starts with four spaces.
		sb.Append(' ', depth * 2).Append(t.name);
		var text = t.GetComponent<TMP_Text>();
		// Newlines are written as \n so each object stays on one output line, e.g. Title
		// "Level\n1".
		if (text && text.enabled && !string.IsNullOrEmpty(text.text)) sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
		var legacy = t.GetComponent<Text>();
		if (legacy && legacy.enabled && !string.IsNullOrEmpty(legacy.text)) sb.Append(" \"").Append(legacy.text.Replace("\n", "\\n")).Append('"');
		var toggle = t.GetComponent<Toggle>();
		if (toggle) sb.Append(toggle.isOn ? " [on]" : " [off]");
		var slider = t.GetComponent<Slider>();
		// At most two decimals, e.g. 0.5 prints [0.5] and 1/3 prints [0.33].
		if (slider) sb.Append(" [").Append(slider.value.ToString("0.##", CultureInfo.InvariantCulture)).Append(']');
		var image = t.GetComponent<Image>();
		if (image && image.enabled) sb.Append(" (image ").Append(image.sprite ? image.sprite.name : "none").Append(')');
		var button = t.GetComponent<Button>();
		// Only buttons that are not interactable are marked.
		if (button && !button.interactable) sb.Append(" (disabled)");
		output.WriteLine(sb.ToString());
		for (int i = 0; i < t.childCount; i++) Show(t.GetChild(i), depth + 1, output);
	}

	static void ShowFoam(TextWriter output)
	{
		GameController game = UnityEngine.Object.FindObjectOfType<GameController>();
		if (!game || game.foam == null) { output.WriteLine("no foam"); return; }
		for (int i = 0; i < game.foam.cells.Count; i++) {
			Foam.Cell cell = game.foam.cells[i];
			Vector2 c = cell.calculateCenter();
			// One line per cell, e.g. "cell 0 ... area 0.42 at (1.00, -0.50) matched"; the match
			// mark appears when the cell's match is set.
			output.WriteLine(string.Format(CultureInfo.InvariantCulture, "cell {0} {1} mix {2} area {3:0.00} at ({4:0.00}, {5:0.00}){6}",
				i, cell.color, cell.colorMixesTo, cell.area, c.x, c.y, cell.match != null ? " matched" : ""));
		}
		// The moves line is written only when the controller has a toolbox; a missing current tool
		// prints "none".
		if (game.toolbox) {
			Toolbox.Tool tool = game.toolbox.toolCurrent;
			output.WriteLine("moves " + game.toolbox.countMoves + ", next tool " + (tool == null ? "none" : tool.type + " " + tool.color));
		}
	}
}
