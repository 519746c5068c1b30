/*
 * Builds colors from packed hex integers, scales alpha, compares channels and weighs brightness.
 */
using UnityEngine;

public static class ColorUtils {
    /// <summary>
    /// Reads 0xRRGGBB and sets alpha to 1; e.g. 0xFF8000 gives r 1, g 128/255 and b 0.
    /// </summary>
    public static Color Create( uint hex24 ){
        return new Color( (0xFF & (hex24 >> 16)) / 255f, (0xFF & (hex24 >> 8)) / 255f, (0xFF & hex24) / 255f );
    }
    /// <summary>
    /// Reads 0xRRGGBBAA, so alpha comes from the lowest byte.
    /// </summary>
    public static Color CreateRGBA( uint hex32 ){
        return new Color( (0xFF & (hex32 >> 24)) / 255f, (0xFF & (hex32 >> 16)) / 255f, (0xFF & (hex32 >> 8)) / 255f, (0xFF & hex32) / 255f );
    }

    public static Color SetAlpha( this Color col, float alpha ){
        col.a = alpha;
        return col;
    }

    /// <summary>
    /// These are the Rec. 709 luminance weights, which sum to 1.
    /// </summary>
    public static float Luminance( Color col ){
        return col.r * 0.2126f + col.g * 0.7152f + col.b * 0.0722f;
    }

    public static Color32 Fade( this Color32 me, float alpha ){
        // Scales and rounds the alpha byte, so an alpha of 200 faded by 0.5 gives 100, and the
        // clamp keeps the result within 0..255.
        return new Color32( me.r, me.g, me.b, (byte)Mathf.Clamp( Mathf.RoundToInt(me.a * alpha), byte.MinValue, byte.MaxValue ) );
    }

    public static Color Fade( this Color me, float alpha ){
        return new Color( me.r, me.g, me.b, Mathf.Clamp01( me.a * alpha ) );
    }

    public static bool IsEqualTo( this Color32 me, Color32 other ){
        return me.r == other.r && me.g == other.g && me.b == other.b && me.a == other.a;
    }

    /// <summary>
    /// Compares float channels exactly, with no tolerance.
    /// </summary>
    public static bool IsEqualTo( this Color me, Color other ){
        return me.r == other.r && me.g == other.g && me.b == other.b && me.a == other.a;
    }
}
