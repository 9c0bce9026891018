using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// These are the rules of the board, each asked over the list of level objects it is given. A layer
/// is the whole unit an object stands in, counted upward: 0 for the upper objects at y 0.5, -1 for
/// the ground and the pit at -0.5, -2 for lowered elevators, pit goals and pit teleports at -1.5.
/// </summary>
public static class Queries
{
	public static int GetLayer(LevelObject obj)
	{
		return Mathf.FloorToInt(obj.Position3D().y);
	}

	public static bool IsOnSameLayer(LevelObject obj1, LevelObject obj2)
	{
		return GetLayer(obj1) == GetLayer(obj2);
	}

	public static List<LevelObject> FindByType(LevelObjectType type, List<LevelObject> world)
	{
		return world.Where(x => x.Type == type).ToList();
	}

	public static List<LevelObject> FindByPosition(Vector2 coordinate, List<LevelObject> world)
	{
		return world.Where(x => x.Position2D == coordinate).ToList();
	}

	public static List<LevelObject> FindByTypeAndPosition(LevelObjectType type, Vector2 coordinate, List<LevelObject> world)
	{
		return world.Where(x => x.Type == type && x.Position2D == coordinate).ToList();
	}

	public static List<LevelObject> GetGroup(Guid groupId, List<LevelObject> world)
	{
		return world.Where(x => x.GroupId == groupId).ToList();
	}

	public static List<LevelObject> GetMovables(List<LevelObject> world)
	{
		return world.Where(x => x.Moveable()).ToList();
	}

	public static Vector3 GetDuckPosition3dOrZero(List<LevelObject> world)
	{
		LevelObject hero = FindByType(LevelObjectType.Hero, world).FirstOrDefault();
		return hero != null ? hero.Position3D() : Vector3.zero;
	}

	/// <summary>
	/// Only objects that can occupy a tile take its room; pit pieces, toggles, mines, lava and balls
	/// do not. A wall stands from the pit floor up, so it takes its tile's room on the layers below it too.
	/// </summary>
	public static List<LevelObject> GetOccupyingObjectsOnLayer(Vector2 coordinate, int layer, List<LevelObject> world)
	{
		return world.Where(x => x.CanOccupy() && x.Position2D == coordinate
			&& (GetLayer(x) == layer || x.Type == LevelObjectType.Static && GetLayer(x) > layer)).ToList();
	}

	public static List<LevelObject> GetOccupyingObjectsOnSameLayer(Vector2 coordinate, LevelObject obj, List<LevelObject> world)
	{
		return GetOccupyingObjectsOnLayer(coordinate, GetLayer(obj), world).Where(x => x != obj).ToList();
	}

	public static LevelObject FindByPositionAndLayer(Vector2 coordinate, int layer, List<LevelObject> world)
	{
		return GetOccupyingObjectsOnLayer(coordinate, layer, world).FirstOrDefault();
	}

	/// <summary>
	/// A group can move when any of its pieces is supported: it stands in the pit, or something that
	/// can support it occupies its tile one layer below.
	/// </summary>
	public static bool CanMoveFrom(LevelObject obj, List<LevelObject> world)
	{
		return IsSupported(obj, world) || GetGroup(obj.GroupId, world).Any(x => IsSupported(x, world));
	}

	private static bool IsSupported(LevelObject obj, List<LevelObject> world)
	{
		return GetLayer(obj) < 0 || GetOccupyingObjectsOnLayer(obj.Position2D, GetLayer(obj) - 1, world).Any(x => x.CanSupport());
	}

	public static bool WillDrown(LevelObject obj, List<LevelObject> world)
	{
		return obj.HasGravity() && FindByTypeAndPosition(LevelObjectType.Lava, obj.Position2D, world).Count > 0;
	}

	public static bool WillDrop(LevelObject obj, List<LevelObject> world)
	{
		return obj.HasGravity() && GetLayer(obj) == 0 && obj.Type != LevelObjectType.Door
			&& FindByTypeAndPosition(LevelObjectType.Lava, obj.Position2D, world).Count == 0 && !CanMoveFrom(obj, world);
	}

	public static bool Alone(LevelObject obj, List<LevelObject> world)
	{
		return !world.Any(x => x != obj && x.GroupId == obj.GroupId);
	}

	/// <summary>
	/// This is obj and every piece of group joined to it through neighbouring tiles.
	/// </summary>
	public static List<LevelObject> GetConnectedGroup(LevelObject obj, List<LevelObject> group)
	{
		List<LevelObject> connected = new List<LevelObject> { obj };
		for (int i = 0; i < connected.Count; i++)
		{
			connected.AddRange(group.Where(x => !connected.Contains(x) && Mathy.Adjacent(x.Position2D, connected[i].Position2D)).ToList());
		}
		return connected;
	}

	public static bool PressesToggle(LevelObject obj, List<LevelObject> world)
	{
		return world.Any(x => x.Type == LevelObjectType.Toggle && x.Position2D == obj.Position2D && IsOnSameLayer(x, obj));
	}

	public static bool AllTogglesPressed(List<LevelObject> world)
	{
		List<LevelObject> toggles = FindByType(LevelObjectType.Toggle, world);
		return toggles.Count > 0 && toggles.All(x => GetOccupyingObjectsOnLayer(x.Position2D, GetLayer(x), world).Count > 0);
	}

	public static bool IsOnTeleport(LevelObject obj, List<LevelObject> world)
	{
		return world.Any(x => x.Type == LevelObjectType.Teleport && x.Position2D == obj.Position2D && GetLayer(x) == GetLayer(obj) - 1);
	}

	public static bool IsHeroOnGoal(List<LevelObject> world)
	{
		return FindByType(LevelObjectType.Hero, world).Any(hero => world.Any(x => x.Type == LevelObjectType.Goal && x.Position2D == hero.Position2D && GetLayer(x) == GetLayer(hero) - 1));
	}
}
