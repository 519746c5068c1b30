// Small helpers the scene builders share: objects, UI elements and the main camera, wired as a scene would hold them.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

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

	public static Button Button(string name, Transform parent, UnityAction onClick = null)
	{
		var b = Ui(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
		if (onClick != null) b.onClick.AddListener(onClick);
		return b;
	}

	public static Sprite Sprite(string name)
	{
		var s = UnityEngine.Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
		s.name = name;
		return s;
	}
}
