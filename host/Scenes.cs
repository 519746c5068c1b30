// The scene builders: each creates the GameObjects and components that the scene of that name held.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class Scenes
{
	public static void RegisterAll()
	{
	}
}
