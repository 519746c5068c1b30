/*
 * Shows a world's background sprite and material, tinted by the current color set's darkening, on
 * whichever renderer this object has. Refresh falls back to the loaded world and prefers a color
 * set's sprite override, then SetBackground writes to the first SpriteRenderer, Image or RawImage
 * found.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class BackgroundForWorld : MonoBehaviour {

	// Some things override their color settings (ie. Urchin story)
	public bool ignoreMaterial;

	// Called automatically when the app changes the color set
	void OnEnable () {
		Refresh ();
	}

	public void Refresh(World worldToShow = null){

		if (worldToShow == null && LevelManager.world) {
			worldToShow = LevelManager.world;
		}

		if (worldToShow) {
			// With no current profile the "normal" color set is used; if the lookup fails, the
			// tint is clear.
			ColorSet colorset	= ColorSet.GetById (Profile.current ? Profile.current.colorset : "normal");
			Color darkening		= colorset != null ? colorset.backgroundDarkening : Color.clear;
			Sprite sprite		= colorset != null && colorset.backgroundOverride != null ? colorset.backgroundOverride : worldToShow.backgroundSprite;

			SetBackground(sprite, 
						  ignoreMaterial ? null : worldToShow.backgroundMaterial, 
						  darkening);
		}
	}
				
	/// <summary>
	/// A null sprite or material keeps the renderer's current one; the color is still set.
	/// </summary>
	public void SetBackground(Sprite sprite, Material material, Color color){

		SpriteRenderer sr = GetComponent<SpriteRenderer>();
		if (sr != null) {
			if (sprite)
				sr.sprite = sprite;
			if (material)
				sr.material = material;
			sr.color = color;
			return;
		}

		Image img = GetComponent<Image>();
		if (img != null) {
			if (sprite)
				img.sprite = sprite;
			if (material)
				img.material = material;
			img.color = color;
			return;
		}

		RawImage imgRaw = GetComponent<RawImage> ();
		if (imgRaw != null) {
			if (sprite)
				imgRaw.texture = sprite.texture;
			if (material)
				imgRaw.material = material;
			imgRaw.color = color;
			return;
		}
	}
}
