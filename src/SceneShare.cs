using System;

/// <summary>
/// This is what Menu and Main hand each other over a scene load: the pack and level chosen or last
/// played. packId stays empty until a level is chosen.
/// </summary>
public static class SceneShare
{
	public static string packId = String.Empty;
	public static int level;
}
