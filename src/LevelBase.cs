/*
 * Base for level definitions. A subclass fills the level grid with the shared MapTile values below
 * and sets gold, the step count for a Gold result.
 */
using UnityEngine;

public class LevelBase
{
	protected int gold;
	/// <summary>
	/// Indexed [row, column], which LevelBuilder reads as [y, x].
	/// </summary>
	protected MapTile[,] level;

	/// <summary>
	/// Each letter names one MapTile, with below false for the lowercase form and true for the
	/// uppercase form, so b and B are both Boulder. LevelBuilder places below tiles 0.5 lower and
	/// puts a pit under them instead of a ground tile.
	/// </summary>
	public static MapTile b = new MapTile {type = LevelObjectType.Boulder, below = false};
	public static MapTile B = new MapTile {type = LevelObjectType.Boulder, below = true};
	public static MapTile c = new MapTile {type = LevelObjectType.Cloud, below = false};
	public static MapTile d = new MapTile {type = LevelObjectType.Door, below = false};
	public static MapTile D = new MapTile {type = LevelObjectType.Door, below = true};
	public static MapTile f = new MapTile {type = LevelObjectType.Fatty, below = false};
	public static MapTile F = new MapTile {type = LevelObjectType.Fatty, below = true};
	/// <summary>
	/// Some types exist in one form only: e, L and P are always below, while c, i, n and s never
	/// are.
	/// </summary>
	public static MapTile e = new MapTile {type = LevelObjectType.Elevator, below = true};
	public static MapTile g = new MapTile {type = LevelObjectType.Goal, below = false};
	public static MapTile G = new MapTile {type = LevelObjectType.Goal, below = true};
	public static MapTile x = new MapTile {type = LevelObjectType.Hero, below = false};
	public static MapTile X = new MapTile {type = LevelObjectType.Hero, below = true};
	public static MapTile h = new MapTile {type = LevelObjectType.HorizontalLog, below = false};
	public static MapTile H = new MapTile {type = LevelObjectType.HorizontalLog, below = true};
	public static MapTile i = new MapTile {type = LevelObjectType.Ice, below = false};
	public static MapTile k = new MapTile {type = LevelObjectType.Kamikaze, below = false};
	public static MapTile K = new MapTile {type = LevelObjectType.Kamikaze, below = true};
	public static MapTile L = new MapTile {type = LevelObjectType.Lava, below = true};
	public static MapTile m = new MapTile {type = LevelObjectType.Mine, below = false};
	public static MapTile M = new MapTile {type = LevelObjectType.Mine, below = true};
	/// <summary>
	/// A Nothing tile produces only a ground tile in LevelBuilder.
	/// </summary>
	public static MapTile n = new MapTile {type = LevelObjectType.Nothing, below = false};
	public static MapTile o = new MapTile {type = LevelObjectType.Olmec, below = false};
	public static MapTile O = new MapTile {type = LevelObjectType.Olmec, below = true};
	public static MapTile q = new MapTile {type = LevelObjectType.OlmecDoor, below = false};
	public static MapTile Q = new MapTile {type = LevelObjectType.OlmecDoor, below = true};
	public static MapTile P = new MapTile {type = LevelObjectType.Pit, below = true};
	public static MapTile r = new MapTile {type = LevelObjectType.Breakable, below = false};
	public static MapTile R = new MapTile {type = LevelObjectType.Breakable, below = true};
	public static MapTile s = new MapTile {type = LevelObjectType.Static, below = false};
	public static MapTile t = new MapTile {type = LevelObjectType.Toggle, below = false};
	public static MapTile T = new MapTile {type = LevelObjectType.Toggle, below = true};
	public static MapTile u = new MapTile {type = LevelObjectType.Teleport, below = false};
	public static MapTile U = new MapTile {type = LevelObjectType.Teleport, below = true};
	public static MapTile v = new MapTile {type = LevelObjectType.VerticalLog, below = false};
	public static MapTile V = new MapTile {type = LevelObjectType.VerticalLog, below = true};
	public static MapTile w = new MapTile {type = LevelObjectType.Ball, below = false};
	public static MapTile W = new MapTile {type = LevelObjectType.Ball, below = true};

	public int Gold
	{
		get { return gold; }
	}

	public MapTile[,] Level
	{
		get { return level; }
	}
}
