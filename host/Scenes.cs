// The scene builders: each creates the GameObjects and components that the scene of that name held,
// with the references their fields need, and hands the animation events of its clips to the Animators.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using static Build;

public static partial class Scenes
{
	public static void RegisterAll()
	{
		SceneManager.RegisterBuilder("Intro", Intro);
		SceneManager.RegisterBuilder("Audio", Audio);
		SceneManager.RegisterBuilder("Menu", Menu);
		SceneManager.RegisterBuilder("Game", Game);
		SceneManager.RegisterBuilder("Test_CellDistanceField", () => Test<Test_CellDistanceField>(t => t.material = new Material(Shader.Find("Unlit/Texture"))));
		SceneManager.RegisterBuilder("Test_CellSimplification", () => Test<Test_CellSimplification>(null));
		SceneManager.RegisterBuilder("Test_CenterWarp", () => Test<Test_CenterWarp>(t => {
			t.image = Ui<RawImage>("Image", Canvas("Canvas").transform);
			t.sources = new[] { new Texture2D(64, 64), new Texture2D(64, 64) };
			t.image.texture = t.sources[0];
		}));
		SceneManager.RegisterBuilder("Test_CirclePacker", () => Test<Test_CirclePacker>(t => t.GetComponent<FoamBackground>().gradient = new Gradient()));
		SceneManager.RegisterBuilder("Test_ListPerformance", () => Test<Test_ListPerformance>(null));
		SceneManager.RegisterBuilder("Test_PhysicsPool", () => Test<Test_PhysicsPool>(null));
		SceneManager.RegisterBuilder("DebugSceneLoader", () => Test<DebugSceneLoader>(null));
	}

	/// A developer's test scene: a main camera and one object with the component.
	static void Test<T>(Action<T> wire) where T : MonoBehaviour
	{
		DebugConsole(MainCamera(), true);
		Events();
		var t = Go(typeof(T).Name).AddComponent<T>();
		if (wire != null) wire(t);
	}

	/// The developers' on-screen console (DebugUtils) with its label prefab, and DebugStats feeding it.
	public static void DebugConsole(Camera camera, bool persistentText)
	{
		var canvas = Canvas("Debug Canvas");
		var go = Go("Debug", null, typeof(DebugUtils), typeof(DebugStats));
		var utils = go.GetComponent<DebugUtils>();
		utils.debugTextUI = Ui<Text>("Console", canvas.transform);
		utils.debugTextUI.raycastTarget = false;
		utils.debugTextUI.gameObject.SetActive(false);
		utils.cameraUI = camera;
		utils.persistentText = persistentText;
		var label = Resources.NewPrefab("DebugLabel");
		label.AddComponent<RectTransform>();
		utils.debugTextPrefab = label.AddComponent<Text>();
		utils.debugTextPrefab.raycastTarget = false;
	}

	static void Intro()
	{
		MainCamera();
		var events = Events();
		var canvas = Canvas("Canvas");
		var go = Go("Intro Loader");
		var animator = go.AddComponent<Animator>();
		var loader = go.AddComponent<MainMenuLoader>();
		loader.eventSystem = events;
		loader.animatorToSignal = animator;
		loader.boolToSetOnLoad = "Exit";
		loader.scenesToLoad = new[] { "Menu" };
		loader.textLoading = Text("Loading", canvas.transform);
		loader.textTitle = Text("Title", canvas.transform, "Foam");
		loader.trademark = Ui("Trademark", canvas.transform).GetComponent<RectTransform>();
		loader.trademark.gameObject.SetActive(false);
		loader.canvasForStarfieldScale = canvas;

		// The intro clip: title, load the menu, wait for it; the exit clip: fade out and unload the intro.
		animator.defaultState = "Intro";
		animator.AddEvent("Intro", 0.2f, "ShowTrademark");
		animator.AddEvent("Intro", 0.5f, "BeginSceneLoad");
		animator.AddEvent("Intro", 1.0f, "WaitForSceneLoad", 1.0f);
		animator.AddEvent("Exit", 0.2f, "HideTrademark");
		animator.AddEvent("Exit", 1.0f, "DestroyIntroScene");
	}
}

/// An animation clip that shows its object's parts (or only one) while one Animator bool is on, or while
/// it is off if the clip hides them, as the clip slides or fades them in and out: the double-tickets
/// notice ("show"), the hint pointer's hand ("active") and the pause menu's Restart ("NoRetry" hides it).
public class BoolClip : MonoBehaviour
{
	public string parameter = "show";
	public bool hides;
	public Transform only;

	void LateUpdate()
	{
		bool on = GetComponent<Animator>().GetBool(parameter) != hides;
		foreach (Transform part in only != null ? new[] { only } : (System.Collections.IEnumerable)transform) if (part.gameObject.activeSelf != on) part.gameObject.SetActive(on);
	}
}
