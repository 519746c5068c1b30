using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Drives TMP glyph vertices from child objects, one per visible character, so physics can move
/// letters, with an optional arc curve and sine wiggle.
/// </summary>
public class TextAnimator : MonoBehaviour
{
	public enum Origin
	{
		Ascender,
		Middle,
		Baseline
	}

	TMP_Text tmp;

	public float delayInSec;

	/// <summary>
	/// Evaluated over 0..1 across the line width; a constant 1 leaves glyph heights unchanged.
	/// </summary>
	public AnimationCurve curvature = AnimationCurve.Linear( 0, 1, 1, 1 );

	public Origin curveOrigin = Origin.Baseline;



	public Vector2 randomOffset = Vector2.zero;

	public Vector2 scaleBoxColliders = Vector2.one;

	// words can have a wiggle effect
	[Header( "Sine Wave Wiggle")]
	public float wiggleFromScale = 20;
	public float wiggleMinimum = 0.15f;
	public float wiggleTimeScale = 2;
	public float wigglePhasePerChar = 0.3f;

	GameObject[] letters;

	public GameObject prefabLetterPhysics;

	bool doReset;

	#region Unity Events
	void Awake()
	{
		tmp		= gameObject.GetComponent<TMP_Text>();
	}

	void Start()
	{
        
    }

	void OnEnable()
	{
		// Forces letters to be rebuilt on re-enable even if the character count is unchanged.
		doReset = true;
		StartCoroutine( WarpText() );
	}
	#endregion


	// delete the previous letters, collect their data and build new sim objects
	// generally do not do this too often, only when the text changes
	void setupLetters()
	{
		doReset = false;

		// clear existing letters
		if ( letters != null )
		{
			// Removes every child, not only letters created here; immediate destroy keeps
			// childCount correct before the new letters are added.
			for ( int i = gameObject.transform.childCount - 1; i >= 0; --i )
			{
				DestroyImmediate( gameObject.transform.GetChild( i ).gameObject );
			}
		}

		TMP_TextInfo textInfo = tmp.textInfo;
		// One slot per character; invisible characters leave null entries.
		letters = new GameObject[ textInfo.characterCount ];

		for ( int i = 0; i < letters.Length; ++i )
		{
			TMP_CharacterInfo charInfo = textInfo.characterInfo[i];
			if ( ! charInfo.isVisible )
				continue;

			if ( prefabLetterPhysics )
            {
				letters[i] = Instantiate( prefabLetterPhysics, transform, false );
            }
			else
            {
				letters[i] = new GameObject( charInfo.character.ToString() );
				letters[i].transform.SetParent( transform, false );
			}

			Transform letter = letters[i].transform;

			int materialIndex = charInfo.materialReferenceIndex;
			int vertexIndex = charInfo.vertexIndex;

			Vector3[] dstVertices	= textInfo.meshInfo[materialIndex].vertices;

			Vector3 lb	= dstVertices[vertexIndex+0];
			Vector3 rt	= dstVertices[vertexIndex+2];
			// Midpoint of the bottom-left and top-right corners plus jitter, e.g. corners (0,0)
			// and (10,20) with no jitter give (5,10).
			Vector3 center = new Vector2( lb.x + rt.x + Random.Range( -randomOffset.x, randomOffset.x ), lb.y + rt.y + Random.Range( -randomOffset.y, randomOffset.y ) ) * 0.5f;

			// set initial position of the letter
			letter.localPosition = center;

			// add a little random spin to the letter, to be tipped over when hit
			letter.Rotate( Vector3.forward, Random.Range( -2f, 2f ), Space.Self );

			// scale the collider 
			BoxCollider2D box = letter.GetComponent<BoxCollider2D>();
			if ( box )
				box.size = new Vector2( (rt.x - lb.x) * scaleBoxColliders.x, (rt.y - lb.y) * scaleBoxColliders.y );
		}
	}

	#region Coroutines
	IEnumerator WarpText()
	{
        if ( delayInSec > 0 )
            yield return new WaitForSeconds( delayInSec );

        // Makes the first ForceMeshUpdate regenerate the mesh.
        tmp.havePropertiesChanged = true;
        TMP_TextInfo textInfo = tmp.textInfo;

        while ( true )
        {
			// first mutate the text
			tmp.renderMode = TextRenderFlags.Render;
			// Rebuilds glyph vertices from the text each frame so the warp below starts from
			// unmodified positions; rendering is then turned off so TMP does not draw the unwarped
			// mesh.
			tmp.ForceMeshUpdate();
			tmp.renderMode = TextRenderFlags.DontRender;

			int characterCount = textInfo.characterCount;
			// Empty text ends the coroutine; it only restarts on the next OnEnable.
			if ( characterCount == 0 )
				break;

			if ( letters == null || letters.Length != characterCount || doReset )
			{
				setupLetters();
			}

			float wigglePhase = 0;
			for ( int i = 0; i < Mathf.Min( characterCount, textInfo.characterInfo.Length ); ++i )
			{
				TMP_CharacterInfo charInfo = textInfo.characterInfo[i];
				if ( !charInfo.isVisible )
					continue;

				int materialIndex = charInfo.materialReferenceIndex;

				TMP_MeshInfo meshInfo	= textInfo.meshInfo[ materialIndex ];
				Vector3[] dstVertices	= meshInfo.vertices;
				int vertexIndex			= charInfo.vertexIndex;
				int lineIndex			= charInfo.lineNumber;

				// center of the letter for placement
				Vector3 center = new Vector2( dstVertices[vertexIndex].x + dstVertices[vertexIndex + 2].x, dstVertices[vertexIndex].y + dstVertices[vertexIndex + 2].y) * 0.5f;

				// for warping the letter shape
				TMP_LineInfo	line	= textInfo.lineInfo[lineIndex];
				float ygroundline		= curveOrigin == Origin.Ascender ? line.ascender : curveOrigin == Origin.Baseline ? line.baseline : line.baseline * 0.5f + line.ascender * 0.5f;
				Extents box				= line.lineExtents;
				// Stores the reciprocal of the line width so r maps x across the line to 0..1; a
				// zero-width line gives infinity.
				float boxWidthInv		= 1f / (box.max.x - box.min.x);		// avoid division in the loop
				float wiggle			= Mathf.Sin( wigglePhase + Time.time * wiggleTimeScale * Mathf.PI ); 
					  // Amplitude grows as localScale.y moves away from 1, with wiggleMinimum
					  // keeping some motion at scale 1.
					  wiggle			*= ( Mathf.Abs( 1.0f - transform.localScale.y ) + wiggleMinimum ) * wiggleFromScale;

				Transform letter = letters[i].transform;
				
				for ( int j = 0; j < 4; ++j )
				{
					Vector3 original = dstVertices[vertexIndex + j];

					float r					= (original.x - box.min.x) * boxWidthInv;
					float adjust			= curvature.Evaluate( r );
					// Scales height about the ground line, e.g. ground 0, y 10 and adjust 1.5 give
					// 15.
					float warp				= ygroundline + (original.y - ygroundline) * adjust;
					original.y				= warp;

					// transform to new position, following the letter's movement
					dstVertices[vertexIndex + j] = transform.InverseTransformPoint( letter.TransformPoint( original - center ) );

					// add some sine wiggle to it
					dstVertices[vertexIndex + j].y += wiggle;
				}

				// increase the phase for the next letter
				wigglePhase += Mathf.PI * wigglePhasePerChar;
			}

			// Upload the mesh with the revised information
			tmp.UpdateVertexData( TMP_VertexDataUpdateFlags.Vertices );

			yield return null;
		}
	}
	#endregion
}
