/*
 * Shows a ticket count and animates changes to it. Refresh reads the count from Profile.current
 * when one exists, otherwise keeps the local field, and writes it to the label. ChangeValue
 * applies the amount to that same place, posts a sound event, optionally spawns a pooled pop-up by
 * the label showing the signed amount, then calls Refresh.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Fabric;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TicketCounter : MonoBehaviour
{
	public enum EffectDirection
	{
		Southeast,
		Southwest,
		East
	}

	int tickets;

	public Image imageCurrency;
	public TextMeshProUGUI textCount;	
	public GameObject prefabChangeEffect;
	public EffectDirection directionOfEffect;
	public EffectsManager effectsManager;
	public float scaleEffect = 1;

	[FabricEvent]
	public string soundOnTickUp;

	ObjectPool poolChangeEffect;

	void OnEnable()
	{
		Refresh();
	}

	public void Refresh()
	{
		tickets = Profile.current ? (int)Profile.current.tickets : tickets;
		textCount.SetText( "{0}", (float)tickets );
	}

	// show animation
	public void ChangeValue( int amount, bool saveProfile=true, bool showChangeEffect=true )
	{
		if ( Profile.current )
		{
			Profile.current.tickets += amount;
			if ( saveProfile )
				Profile.current.Save(false);
		}
		else
		{
			tickets					+= amount;	
		}

		EventManager.Instance.PostEvent( soundOnTickUp );

		if ( prefabChangeEffect && showChangeEffect && gameObject.activeInHierarchy )
		{
			// The pool is created on first use and kept for later calls.
			if ( poolChangeEffect == null )
				poolChangeEffect	= new ObjectPool( prefabChangeEffect, 32 );

			Bounds bounds			= textCount.textBounds;
            // East starts the effect at the text's vertical middle, the other directions at its
            // bottom, always at the right edge.
            float fromY				= ( directionOfEffect == TicketCounter.EffectDirection.East ) ? 0.5f : 0;
            Vector3 sp				= textCount.transform.TransformPoint( bounds.max.x, Mathf.Lerp( bounds.min.y, bounds.max.y, fromY ), bounds.max.z );

			GameObject go			= effectsManager.Spawn( poolChangeEffect, transform, sp, Color.white );

			// place in sibling index after the icon
			go.transform.SetSiblingIndex( imageCurrency.transform.GetSiblingIndex() + 1 );

            Animator animator       = go.GetComponent<Animator>();
            if ( animator != null )
            {
				animator.SetInteger( "direction", (int)directionOfEffect );
            }

			go.transform.localScale = new Vector3( scaleEffect, scaleEffect, scaleEffect );

			effectsManager.Remove( go, 1 );

			TextMeshProUGUI text	= go.GetComponentInChildren<TextMeshProUGUI>();
			if ( text )
			{
				// Positive amounts get an explicit plus sign, while zero and negative values show
				// as they are, e.g. -3.
				if ( amount <= 0 )
					text.SetText( "{0}", (float)amount );
				else
					text.SetText( "+{0}", (float)amount );
			}
		}

		Refresh();
	}
}
