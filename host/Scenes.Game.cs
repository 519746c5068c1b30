// The Game scene: the GameController with its foam, HUD, toolbox, counters and end screens.
using System;
using UnityEngine;
using static Build;

public static partial class Scenes
{
	static void Game() { }
}
