/*
 * Bends each line of the text component onto a circular arc of the given radius. LateUpdate
 * rebuilds when the text reports changed properties or after OnEnable or Refresh sets forceUpdate.
 * WarpText regenerates the glyph quads, lets KernForArc shift characters horizontally by the
 * spacing rules, then rotates each visible quad onto a circle centred below its line.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using System;

[RequireComponent( typeof( TMP_Text ) )]
[ExecuteInEditMode]
public class TextArc : MonoBehaviour
{
	[Serializable]
	public class Spacing
	{
		public char character = 'T';
		/// <summary>
		/// Applied when a character matches, and again for the next unlisted character on the same
		/// line; negative values pull neighbours closer.
		/// </summary>
		public float padding = -5;
	}

	public enum Path
	{
		Ascender,
        Middle,
		Baseline
    }

	TMP_Text	tmp;

	public float radius		= 100;

	[Range(-180,180)]
	public int angleOrigin	= 0;

	public Path arcPath		= Path.Baseline;
	public bool flip		= false;

	public float generalSpacing;
	public float extraCJKSpacing;
	public Spacing[] spacing;

	/// <summary>
	/// Set by OnEnable and Refresh so LateUpdate rebuilds even when the text has not changed.
	/// </summary>
	bool forceUpdate;

	#region Unity Events
	void Awake()
	{
		tmp		= gameObject.GetComponent<TMP_Text>();
		tmp.ignoreRectMaskCulling = true;
	}

	void OnEnable()
	{
		forceUpdate = true;
	}

    void OnDisable()
    {
		if ( tmp )
        {
			// WarpText leaves the component in DontRender, so normal rendering is restored here.
			tmp.renderMode = TextRenderFlags.Render;
		}
    }

    void LateUpdate()
	{
		if ( tmp.havePropertiesChanged || forceUpdate )
        {
			forceUpdate = false;

			WarpText();
        }
    }
	#endregion

    public void Refresh()
    {
		forceUpdate = true;
    }

	void WarpText()
	{
        tmp.havePropertiesChanged = true;
		tmp.renderMode = TextRenderFlags.Render;
		// The forced rebuild starts from fresh glyph quads, so arc and kerning offsets are never
		// stacked on a previous warp.
		tmp.ForceMeshUpdate();
		tmp.renderMode = TextRenderFlags.DontRender;
		TMP_TextInfo textInfo = tmp.textInfo;

		int characterCount = textInfo.characterCount;
		if ( characterCount == 0 )
			return;

		KernForArc();

        for ( int i = 0; i < characterCount; ++i )
		{
			TMP_CharacterInfo charInfo = textInfo.characterInfo[i];
			if ( ! charInfo.isVisible )
				continue;

			int materialIndex		= charInfo.materialReferenceIndex;

			TMP_MeshInfo meshInfo	= textInfo.meshInfo[ materialIndex ];
			Vector3[] dstVertices	= meshInfo.vertices;
			int vertexIndex			= charInfo.vertexIndex;
			int lineIndex			= charInfo.lineNumber;

			TMP_LineInfo	line	= textInfo.lineInfo[lineIndex];
			float ygroundline		= arcPath == Path.Ascender ? line.ascender : arcPath == Path.Baseline ? line.baseline : line.baseline * 0.5f + line.ascender * 0.5f;
			Extents box				= line.lineExtents;
			float boxWidth			= box.max.x - box.min.x;
			float boxWidthInv		= 1 / boxWidth;
			// Half the line width is laid along the arc: width 200 at radius 100 gives a half span
			// of 0.5 rad, a full span of 1 rad and an arc length of 100.
			float halfSpanAngle		= 0.25f * boxWidth / radius;
			float x					= box.min.x + boxWidth * 0.5f;
			// The circle's centre sits radius below the ground line at the line's horizontal
			// middle; lx, ly is the point on that circle at the character's angle.
			float y					= ygroundline - radius;
			float charX				= 0.5f * (dstVertices[vertexIndex].x + dstVertices[vertexIndex + 2].x);
			float charFraction		= (charX - box.min.x) * boxWidthInv;

			// Maps the character centre from 0..1 across the line to an angle from -halfSpanAngle to
			// +halfSpanAngle, reversed when flipped, e.g. 0.5 gives angleOrigin.
			float angle				= angleOrigin * Mathf.Deg2Rad + (flip ? halfSpanAngle - halfSpanAngle * 2 * charFraction : -halfSpanAngle + halfSpanAngle * 2 * charFraction);

			float sin				= Mathf.Sin( angle );
			float cos				= Mathf.Cos( angle );

			float lx				= x + sin * radius;
			float ly				= y + cos * radius;

			// each vertex
			for ( int j = 0; j < 4; ++j )
			{
				Vector3 original		= dstVertices[vertexIndex + j];

				float xox				= original.x - charX;
				float yoy				= original.y - ygroundline;

				float xx = lx + xox * cos + yoy * sin;
				float yy = ly - xox * sin + yoy * cos;
				
				dstVertices[vertexIndex + j] = new Vector3( xx, yy, 0 );
			}

			// reverse the winding order for the shape if we're flipping the letters
			if ( flip )
			{
				// 0----1
				// |    |
				// 2----3
				Vector3 temp		= dstVertices[vertexIndex + 0];
				dstVertices[vertexIndex + 0] = dstVertices[vertexIndex + 2];
				dstVertices[vertexIndex + 2] = temp;

				temp				= dstVertices[vertexIndex + 1];
				dstVertices[vertexIndex + 1] = dstVertices[vertexIndex + 3];
				dstVertices[vertexIndex + 3] = temp;
			}
		}

		tmp.UpdateVertexData( TMP_VertexDataUpdateFlags.Vertices );
	}

	void KernForArc()
	{
		TMP_TextInfo textInfo			= tmp.textInfo;
		int characterCount				= textInfo.characterCount;
		int lineCount					= textInfo.lineCount;
		float spacingAmt				= generalSpacing;

		string lang						= LocalizationManager.CurrentLanguageCode;
		if ( lang.StartsWith( "zh" ) || lang.StartsWith( "ja" ) || lang.StartsWith( "ko" ) )
			spacingAmt					+= extraCJKSpacing;

		// Each line's offset starts at minus half of what the second pass will add, so cumulative
		// shifts run from about minus half to plus half and the line stays centred: with spacing 2
		// and three unlisted characters the start is -4 and the characters move by -2, 0 and +2.
		float[] xform					= new float[lineCount];

		// measure how much each line is short by, to center it
		for ( int i = 0; i < lineCount; ++i )
			xform[i]					= spacingAmt * -0.5f;

		// measure the left side
		int lastLine					= -1;
		Spacing spacingState			= null;

		for ( int i = 0; i < characterCount; ++i )
		{
			int line					= textInfo.characterInfo[i].lineNumber;
			char c						= textInfo.characterInfo[i].character;

			Spacing spacingInfo			= FindSpacingFor( c );

			if ( spacingInfo != null )
			{
				xform[line]				-= spacingInfo.padding * 0.5f;
				lastLine				= line;
				spacingState			= spacingInfo;
			}
			else
			{
				// lastLine only matches after a listed character on this line, which also set
				// spacingState, so the padding read here is that previous character's.
				if ( lastLine == line )
					xform[line]			-= spacingState.padding * 0.5f;

				lastLine				= -1;
			}

			xform[line]					-= spacingAmt * 0.5f;
		}

		// measure the right side and offset all
		lastLine						= -1;

		for ( int i = 0; i < characterCount; ++i )
		{
			int line					= textInfo.characterInfo[i].lineNumber;
			char c						= textInfo.characterInfo[i].character;

			Spacing spacingInfo			= FindSpacingFor( c );

			if ( spacingInfo != null )
			{
				xform[line]				+= spacingInfo.padding;
				lastLine				= line;
				spacingState			= spacingInfo;
			}
			else
			{
				if ( lastLine == line )
					xform[line]			+= spacingState.padding;
				
				lastLine				= -1;
			}

			xform[line]					+= spacingAmt;

			if ( ! textInfo.characterInfo[i].isVisible )
				continue;

			int materialIndex			= textInfo.characterInfo[i].materialReferenceIndex;
			TMP_MeshInfo mesh			= textInfo.meshInfo[materialIndex];
			Vector3[] dstVertices		= mesh.vertices;
			int vertexIndex				= textInfo.characterInfo[i].vertexIndex;

			// each vertex
			for ( int j = 0; j < 4; ++j )
			{
				Vector3 pt				= dstVertices[vertexIndex + j];

				// offset from center
				pt.x					+= xform[line];

				dstVertices[vertexIndex + j] = pt;
			}
		}
	}

	/// <summary>
	/// Linear search where the first entry with the character wins; a null array or no match gives
	/// null.
	/// </summary>
	Spacing FindSpacingFor( char cc )
	{
		if ( spacing != null )
		{
			int count						= spacing.Length;

			for ( int i = 0; i < count; ++i )
			{
				if ( spacing[i].character == cc )
					return spacing[i];
			}
		}

		return null;
	}
}
