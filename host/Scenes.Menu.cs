// The Menu scene (the world map, its overlays and the settings carousel) and the Audio scene.
using System;
using UnityEngine;
using static Build;

public static partial class Scenes
{
	static void Audio() { }
	static void Menu() { }
}
