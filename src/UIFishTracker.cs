/*
 * Points an indicator arrow at an off-screen blowfish. Each frame it converts the fish's world
 * position to canvas units and slides the N and S arrows along x and the W and E arrows along y.
 * It then picks one of eight directions from inset bands near the canvas edges and shows only that
 * arrow. It shows no arrow while the fish is inactive or still near the canvas.
 */
using UnityEngine;

public class UIFishTracker : MonoBehaviour {
	public Canvas canvas;
	public Transform blowfish;

	// note the order! counter-clockwise from N to NE
	public enum DirIndex { N = 0, NW, W, SW, S, SE, E, NE, None = 8 }
	[Tooltip("Required order is: N NW W SW S SE E NE")]
	public RectTransform[] arrows;

	void OnEnable() {
		showDirIndex(DirIndex.None);
	}

	void Update() {
		if (!blowfish.gameObject.activeInHierarchy) {
			showDirIndex(DirIndex.None);
			return;
		}

		// find UI position of blowfish
		Vector3 bfPos = blowfish.position;
		Camera cam = canvas.worldCamera ? canvas.worldCamera : Camera.main;
		bfPos = cam.WorldToViewportPoint(bfPos);
		RectTransform canvasXfm = canvas.transform as RectTransform;
		Vector2 canSize = canvasXfm.sizeDelta;
		// Viewport coordinates run 0..1 from the bottom-left, so scaling by the canvas size gives
		// canvas units; e.g. viewport (0.5, 1.2) on a 1280x720 canvas gives (640, 864).
		Vector2 bfPosUI = Vector2.Scale(bfPos, canSize);

		// align arrows to fish position (but not in scale)
		setArrowX(DirIndex.N, bfPosUI.x);
		setArrowY(DirIndex.W, bfPosUI.y);
		setArrowY(DirIndex.E, bfPosUI.y);
		setArrowX(DirIndex.S, bfPosUI.x);

		float offInset = 40f;
		float hAreaInset = 160;
		float vAreaInset = 112;
		float needNtop = canSize.y - vAreaInset;
		float noNtop = canSize.y + offInset;
		float needWleft = hAreaInset;
		float noWleft = -offInset;
		float needSbottom = vAreaInset;
		float noSbottom = -offInset;
		float needEright = canSize.x - hAreaInset;
		float noEright = canSize.x + offInset;

		// choose the direction by unity's corner screen coords
		DirIndex dir = DirIndex.S;
		// A corner arrow needs the fish past both a horizontal and a vertical band; with x inside
		// the bands and y below needNtop the default S stays. For (640, 864), x lies in 160..1120
		// and y > 608, so dir is N.
		if (bfPosUI.x < needWleft) {
			if (bfPosUI.y > needNtop) {
				dir = DirIndex.NW;
			}
			else if (bfPosUI.y < needSbottom) {
				dir = DirIndex.SW;
			}
			else {
				dir = DirIndex.W;
			}
		}
		else if (bfPosUI.x > needEright) {
			if (bfPosUI.y > needNtop) {
				dir = DirIndex.NE;
			}
			else if (bfPosUI.y < needSbottom) {
				dir = DirIndex.SE;
			}
			else {
				dir = DirIndex.E;
			}
		}
		else if (bfPosUI.y > needNtop) {
			dir = DirIndex.N;
		}

		// not off screen yet?
		if (bfPosUI.y < noNtop && bfPosUI.y > noSbottom && bfPosUI.x > noWleft && bfPosUI.x < noEright ) {
			dir = DirIndex.None;
		}

		showDirIndex(dir);
	}

	void setArrowX(DirIndex dir, float x) {
		RectTransform xfm = arrows[(int)dir];
		xfm.anchoredPosition = new Vector2(x, xfm.anchoredPosition.y);
	}

	void setArrowY(DirIndex dir, float y) {
		RectTransform xfm = arrows[(int)dir];
		xfm.anchoredPosition = new Vector2(xfm.anchoredPosition.x, y);
	}

	RectTransform showDirIndex(DirIndex dir) {
		int idx = (int)dir;
		for (int i = 0; i < arrows.Length; ++i) {
			arrows[i].gameObject.SetActive(i == idx);
		}
		// None (8) lies past the eight arrows, so every arrow is hidden and null is returned.
		return idx < arrows.Length ? arrows[idx] : null;
	}
}
