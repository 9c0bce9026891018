/*
 * Wraps a spawned Transform with its game-logic type, 2D grid position, group id and active flag.
 * Its predicates sort types by behaviour: moved by the player, pushable, affected by gravity,
 * moving in groups, explodable, occupying or supporting. GetState captures a snapshot as a
 * LevelObjectChange, which StateChange collects.
 */
using System;
using UnityEngine;

public class LevelObject
{
	public LevelObject(Transform levelobject, LevelObjectType type, Vector2 position)
	{
		Object = levelobject;
		Type = type;
		Position2D = position;
		this.Active = true;

		// Every wrapped instance is enlarged by 0.1% on each axis at creation.
		levelobject.localScale = Vector3.Scale(levelobject.localScale, new Vector3(1.001f, 1.001f, 1.001f));
	}

	public Transform Object
	{
		get;
		set;
	}

	public LevelObjectType Type
	{
		get;
		set;
	}

	public Vector2 Position2D 
	{
		get;
		set;
	}

	public Guid GroupId 
	{
		get;
		set;
	}
	
	public bool Active
	{
		get;
		set;
	}
	
	public bool Moveable()
	{
		// Hero and Fatty plus the other listed types. Cloud is moveable but not affected by
		// gravity, while Static has gravity but is not moveable.
		return MovedByPlayer() || Type == LevelObjectType.Door || Type == LevelObjectType.Boulder || Type == LevelObjectType.Breakable || Type == LevelObjectType.Cloud || Type == LevelObjectType.Ice || Type == LevelObjectType.Kamikaze || Type == LevelObjectType.Olmec || Type == LevelObjectType.VerticalLog || Type == LevelObjectType.HorizontalLog;
	}
	
	public bool MovedByPlayer()
	{
		return Type == LevelObjectType.Hero || Type == LevelObjectType.Fatty;
	}
	
	public bool HasGravity()
	{
		return Type == LevelObjectType.Door || Type == LevelObjectType.Boulder || Type == LevelObjectType.Breakable || Type == LevelObjectType.Fatty || Type == LevelObjectType.Hero || Type == LevelObjectType.Olmec || Type == LevelObjectType.VerticalLog || Type == LevelObjectType.HorizontalLog || Type == LevelObjectType.Static || Type == LevelObjectType.Ice || Type == LevelObjectType.Kamikaze; 
	}
	
	public bool MovesInGroup()
	{
		return Type == LevelObjectType.HorizontalLog || Type == LevelObjectType.VerticalLog;
	}
	
	public bool CanExplode()
	{
		return Type == LevelObjectType.Hero || Type == LevelObjectType.Fatty || Type == LevelObjectType.Door || Type == LevelObjectType.Boulder || Type == LevelObjectType.Breakable || Type == LevelObjectType.Kamikaze || Type == LevelObjectType.Ice || Type == LevelObjectType.Olmec || Type == LevelObjectType.HorizontalLog || Type == LevelObjectType.VerticalLog;
	}
	
	public bool CanOccupy()
	{
		// Pit, Lava, Mine, Toggle and Ball are the only types that return false here.
		return Type == LevelObjectType.Static || Type == LevelObjectType.Door || Type == LevelObjectType.OlmecDoor || Type == LevelObjectType.Elevator || Type == LevelObjectType.Nothing || Type == LevelObjectType.Goal || Type == LevelObjectType.Teleport || Moveable();
	}
	
	public bool CanSupport()
	{
		// Same as CanOccupy, except that Hero and Kamikaze cannot hold anything up.
		return (CanOccupy() && Type != LevelObjectType.Hero && Type != LevelObjectType.Kamikaze);
	}
	
	public Vector3 Position3D()
	{
		return Object.position;
	}

	/// <summary>
	/// Position and rotation are Unity value types, so the snapshot keeps them even if the object
	/// moves later; the object itself is kept by reference.
	/// </summary>
	public static LevelObjectChange GetState(LevelObject lvlObject, Change change)
	{
		LevelObjectChange info = new LevelObjectChange();
		info.Object = lvlObject;
		info.Position = lvlObject.Object.position;
		info.Rotation = lvlObject.Object.rotation;
		info.Active = lvlObject.Active;
		info.GroupId = lvlObject.GroupId;
		info.ChangedBy = change;
		return info;
	}

}
