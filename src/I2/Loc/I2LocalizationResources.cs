/*
 * Declares a contract for loading assets from bundles and byte-backed flags marking a
 * translation's origin.
 */
using System;
using UnityEngine;


namespace I2.Loc
{
    public interface IResourceManager_Bundles
    {
        UnityEngine.Object LoadFromBundle( string path, Type assetType );
    }
	
	public enum TranslationFlag : byte { Normal = 1, AutoTranslated = 2 }
}
