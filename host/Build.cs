// Small helpers the scene builders share: objects, UI elements and the main camera, wired as a scene would hold them.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public static class Build
{
	public static GameObject Go(string name, Transform parent = null, params Type[] components)
	{
		var go = new GameObject(name, components);
		if (parent) go.transform.SetParent(parent, false);
		return go;
	}

	/// A UI element stretched over its parent.
	public static GameObject Ui(string name, Transform parent, params Type[] components)
	{
		var go = new GameObject(name, typeof(RectTransform));
		if (parent) go.transform.SetParent(parent, false);
		var rt = (RectTransform)go.transform;
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.sizeDelta = Vector2.zero;
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	public static T Ui<T>(string name, Transform parent) where T : Component
	{
		return Ui(name, parent, typeof(T)).GetComponent<T>();
	}

	public static Camera MainCamera(string name = "Main Camera", Transform parent = null)
	{
		var go = Go(name, parent, typeof(Camera));
		go.tag = "MainCamera";
		go.transform.position = new Vector3(0, 0, -10);
		var cam = go.GetComponent<Camera>();
		cam.orthographic = true;
		cam.orthographicSize = 5;
		return cam;
	}

	public static EventSystem Events(Transform parent = null)
	{
		return Go("EventSystem", parent, typeof(EventSystem)).GetComponent<EventSystem>();
	}

	public static Canvas Canvas(string name, Transform parent = null, Camera camera = null)
	{
		var go = Ui(name, parent, typeof(Canvas), typeof(GraphicRaycaster));
		var rt = (RectTransform)go.transform;
		rt.sizeDelta = new Vector2(Screen.width, Screen.height);
		var canvas = go.GetComponent<Canvas>();
		if (camera) {
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
			canvas.worldCamera = camera;
		}
		return canvas;
	}

	public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
	{
		var t = Ui<TextMeshProUGUI>(name, parent);
		t.text = text;
		return t;
	}

	/// Places a UI element: size w x h, its centre at x,y from the anchor point ax,ay of its parent.
	public static RectTransform At(GameObject go, float ax, float ay, float x, float y, float w, float h)
	{
		var rt = (RectTransform)go.transform;
		rt.anchorMin = rt.anchorMax = new Vector2(ax, ay);
		rt.anchoredPosition = new Vector2(x, y);
		rt.sizeDelta = new Vector2(w, h);
		return rt;
	}

	/// A text that lets taps through.
	public static TextMeshProUGUI Label(string name, Transform parent, string text = "")
	{
		var t = Text(name, parent, text);
		t.raycastTarget = false;
		return t;
	}

	/// A label that shows its term's translation.
	public static Localize Term(string name, Transform parent, string term = "")
	{
		var loc = Label(name, parent).gameObject.AddComponent<Localize>();
		loc.mTerm = term;
		return loc;
	}

	/// persistent: the click calls onClick as a scene-wired listener, as the inspector holds it.
	public static Button Button(string name, Transform parent, UnityAction onClick = null, bool persistent = false)
	{
		var b = Ui(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
		if (onClick != null) {
			if (persistent) b.onClick.AddPersistentListener(onClick);
			else b.onClick.AddListener(onClick);
		}
		return b;
	}

	/// A button placed as At places it, its name on a label child of the given name.
	public static Button Button(string name, Transform parent, UnityAction onClick, bool persistent, string label, float ax, float ay, float x, float y, float w, float h)
	{
		var b = Button(name, parent, onClick, persistent);
		At(b.gameObject, ax, ay, x, y, w, h);
		Label(label, b.transform, name);
		return b;
	}

	/// The four animation events of a UIPopupMessage's open and close clips.
	public static Animator PopupEvents(Animator anim)
	{
		anim.AddEvent("open", 0f, "animEvent_OnPopupOpening");
		anim.AddEvent("open", 0.3f, "animEvent_OnPopupOpen");
		anim.AddEvent("close", 0f, "animEvent_OnPopupStartClose");
		anim.AddEvent("close", 0.25f, "animEvent_OnPopupClosed");
		return anim;
	}

	public static Sprite Sprite(string name)
	{
		var s = UnityEngine.Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
		s.name = name;
		return s;
	}
}
