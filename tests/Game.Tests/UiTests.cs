/*
 * Three tests that run against the shared in-process game fixture and set the input themselves: a
 * settings carousel filtered to one language, a button whose show mode hides it, and a loot bubble
 * dragged 30 pixels. Each test resets the filter or destroys the object it made at its end.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// The game's UI pieces in the running game, where the test itself must set their input: a carousel's
/// filter, a demo-mode button, a drag on a loot bubble.
[Collection("Engine")]
public class UiTests : IClassFixture<RunningGame>
{
	/// <summary>
	/// The fixture is taken only so the game is running before these tests; it is not kept.
	/// </summary>
	public UiTests(RunningGame game) { }

	[Fact]
	public void ACarouselFilteredToOneMenuKeepsItCentred()
	{
		UICarouselMenu languages = Resources.FindObjectsOfTypeAll<UIScreenSettings>()[0].menuOfLanguages;
		languages.SetMenuFilter(menu => menu.name == "de");
		try {
			Assert.Equal(1, languages.countMenus);
			// The lone menu's x is the container's x negated, so the two offsets cancel.
			Assert.Equal(-languages.container.anchoredPosition.x, ((RectTransform)languages.GetMenuAt(0).transform).anchoredPosition.x);
		}
		finally {
			languages.SetMenuFilter(null);
		}
	}

	[Fact]
	public void AButtonHiddenByItsShowModeIsNotSelected()
	{
		var go = new GameObject("Demo Only", typeof(RectTransform), typeof(Button));
		go.SetActive(false);
		var navigator = go.AddComponent<UIFocusNavigator>();
		navigator.selectOnEnable = true;
		// This is the opposite of the profile's current mode, so enabling the button should hide
		// it again.
		navigator.showMode = Profile.current.demoMode ? UIFocusNavigator.ShowMode.NonDemoMode : UIFocusNavigator.ShowMode.DemoMode;
		EventSystem.current.SetSelectedGameObject(null);
		go.SetActive(true);
		Assert.False(go.activeSelf);
		Assert.Null(EventSystem.current.currentSelectedGameObject);
		Object.DestroyImmediate(go);
	}

	[Fact]
	public void ALootBubbleFlungAwayMovesAtTheDragsSpeed()
	{
		var go = new GameObject("Loot", typeof(RectTransform), typeof(Rigidbody2D));
		var bubble = go.AddComponent<UILootBubble>();
		var data = new PointerEventData(EventSystem.current) {
			pointerPressRaycast = new RaycastResult { module = GameObject.Find("Menu/Canvas Map").GetComponent<GraphicRaycaster>() },
			position = new Vector2(500, 900),
		};
		Camera camera = data.pressEventCamera;
		bubble.OnBeginDrag(data);
		data.position = new Vector2(530, 900);
		bubble.OnDrag(data);
		bubble.OnEndDrag(data);
		// The 30-pixel drag is converted to world units, and the expected speed is that distance
		// divided by the smoothed frame time, to 3 decimal places.
		float moved = camera.ScreenToWorldPoint(new Vector2(530, 900)).x - camera.ScreenToWorldPoint(new Vector2(500, 900)).x;
		Assert.Equal(moved / Time.smoothDeltaTime, go.GetComponent<Rigidbody2D>().velocity.x, 3);
		Object.DestroyImmediate(go);
	}
}
