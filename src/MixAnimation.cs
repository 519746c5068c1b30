/*
 * A ScriptableObject holding a frame rate and texture frames that the indexer reads and writes
 * directly, so a bad index throws.
 */
using UnityEngine;

[System.Serializable]
public class MixAnimation : ScriptableObject
{
	public Texture2D[]	frames;
	public int			frameRate = 30;

	//--------------------------------------------------------------------------------------------------------

	public int Length { get { return frames.Length; } }

	public Texture2D this[int frame]
	{
		get { return frames[frame]; }
		set { frames[frame] = value; }
	}
}
