using UnityEngine;
using System.Text;
using System;
using UnityEngine.Serialization;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class ColorSet : ScriptableObjectResource<ColorSet> {
	public const string DefaultID = "normal";
	
	public string uid;

	public Material bubbleNormal, bubbleEmpty, bubbleShadow;
	[FormerlySerializedAs("bubbleMatch")] public Material bubbleDeflating;
	public Material bubbleTicket;
	
	public Sprite backgroundOverride;
	
	public Color[] colors;
	
	public Color this [Foam.Cell.Color selector] {
		get {
			return colors [(int) selector];
		}
		set {
			colors [(int) selector] = value;
		}
	}
	
	public bool isNightMode {
		get {
			return ColorUtils.Luminance(colorEdgeOutside) < 0.3f;
		}
	}

	public Color albedo = new Color (0.9f, 0.9f, 0.9f);

	public Foam.Cell.Color enhanceOnHot = Foam.Cell.Color.yellow;
	[ColorUsageAttribute (false, true, 0, 2, 0, 1)]
	public Color enhanceMultiplier = new Color (1.05f, 0.95f, 0, 1);
	
	public Color colorMoveCountOverride = Color.clear;
	public Color colorMoveCount { 
		get {
			if ( colorMoveCountOverride == Color.clear ) {
				if ( LevelManager.world ) {
					return LevelManager.world.colorMoveCount;
				}
				return new Color (0.576f, 0.753f, 0.808f); // sky blue
			}
			return colorMoveCountOverride;
		}
	}
	
	public Color colorMoveCircle = Color.white;

	public Color backgroundDarkening = Color.black;

	[Space (10)]
	public Color32 colorEdgeOutside = Color.white;
	
	public Color32 colorEdgeInside = Color.white;
	
	public Color32 colorEdgeDisabled = Color.white;

	public string replaceTags (string message, string sprite, string tag = "c") {
		
		var token = new StringBuilder(32);
		var spriteCode = new StringBuilder(64);

		for ( var col = Foam.Cell.Color.clear; col <= Foam.Cell.Color.wild; col++ ) {
			var colorName = col.ToString();

			token.Append("<").Append(tag).Append("=").Append(colorName).Append(">");
			var spriteName = sprite;
			var tokenName = token.ToString();

			if ( message.IndexOf(tokenName) >= 0 ) {
				var color = colors [(int) col];
				if ( col == Foam.Cell.Color.brown ) {
					color *= new Color(1.3f, 1.3f, 1.3f);
				}else if ( col == Foam.Cell.Color.wild ) {
					spriteName = sprite + "_wild";
				}
				var htmlColor = ColorUtility.ToHtmlStringRGB(color);

				spriteCode.Append("<sprite name=\"").Append(spriteName).Append("\" color=#").Append(htmlColor).Append(">");
				message = message.Replace(tokenName, spriteCode.ToString());
				spriteCode.Length = 0;
			}
				
			token.Length = 0;
		}
			
		return message;
	}

	public static ColorSet GetById (string id) {
		var resources = ScriptableObjectResource<ColorSet>.resources;
		for ( int i=0, n=resources.Length; i<n; i++ ) {
			var cs = resources [i];
			if ( cs.uid == id ) {
				return cs;
			}
		}
		return null;
	}
}
