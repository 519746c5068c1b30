/*
 * Serializable asset holding an ad's type; AdManager finds it by id.
 */
using UnityEngine;
using System;

[System.Serializable]
public class AdPlacement : ScriptableObjectResource<AdPlacement>
{
    public AdType type;
    public string idForUnityAds;
}
