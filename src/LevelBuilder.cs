/*
 * Turns one map cell into its scene objects: the inspector-assigned prefab for the cell's type, a
 * ground tile or pit under it, and an extra goal for an olmec door. Each spawned Transform is
 * wrapped in a LevelObject that keeps the cell's type and game coordinate. GetLavaIced spawns the
 * iced-lava prefab as a Pit object.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelBuilder : MonoBehaviour 
{
	[Header("Blocks")]
	public Transform ball;
	public Transform boulder;
	public Transform breakable;
	public Transform door;
	public Transform elevator;
	public Transform fatty;
	public Transform goal;
	public Transform goalPit;
	public Transform hedge;
	public Transform hedgeTop;
	public Transform hero;
	public Transform kamikaze;
	public Transform lava;
	public Transform lavaIced;
	public Transform lavaNaked;
	public Transform log;
	public Transform mine;
	public Transform olmec;
	public Transform olmecDoor;
	public Transform pit;
	public Transform teleport;
	public Transform tile;
	public Transform toggle;
	public Transform togglePit;

	public List<LevelObject> GetLevelObjects(IntVector2 mapCoordinate, Vector2 gameCoordinate, MapTile[,] map)
	{
		List<LevelObject> objects = new List<LevelObject> ();
		Transform levelObject = null;
		
		// The map is read as [y, x] at mapCoordinate; gameCoordinate is used only for placement.
		MapTile mapTile = map[mapCoordinate.y, mapCoordinate.x];
		LevelObjectType type = mapTile.type;

		Quaternion rotation = Quaternion.identity;
		// By default, below tiles sit 0.5 lower; some cases below override the position.
		Vector3 position = !mapTile.below ? Mathy.CoordinateToPosition(gameCoordinate) : Mathy.CoordinateToPosition(gameCoordinate, -0.5f);

		// Types without a case here, such as Cloud, Ice, Nothing and Pit, spawn no main object but
		// can still get ground or a pit below.
		switch (mapTile.type) 
		{
		case LevelObjectType.Ball:
			levelObject = ball;
			break;
		case LevelObjectType.Boulder:
			levelObject = boulder;
			break;
		case LevelObjectType.Breakable:
			levelObject = breakable;
			break;
		case LevelObjectType.Door:
			levelObject = door;
			break;
		case LevelObjectType.Elevator:
			levelObject = elevator;
			position = Mathy.CoordinateToPosition (gameCoordinate, -1.5f);
			break;
		case LevelObjectType.Fatty:
			levelObject = fatty;
			break;
		case LevelObjectType.Goal:
			levelObject = (mapTile.below) ? goalPit : goal;
			// A below goal uses the pit variant at -1.5; otherwise the plain goal sits at -0.5.
			position = (mapTile.below) ? Mathy.CoordinateToPosition(gameCoordinate, -1.5f) : Mathy.CoordinateToPosition(gameCoordinate, -0.5f);
			break;
		case LevelObjectType.Hero:
			levelObject = hero;
			rotation = Quaternion.Euler(0f, 90f, 90f);
			break;
		case LevelObjectType.HorizontalLog:
			levelObject = log;
			rotation = Quaternion.Euler(0f, 90f, 0f);
			break;
		case LevelObjectType.Kamikaze:
			levelObject = kamikaze;
			break;
		case LevelObjectType.Lava:
			// Uses the bare lava prefab when the cell in row y-1 is also lava, and the normal one
			// otherwise.
			levelObject = (map[mapCoordinate.y-1, mapCoordinate.x].type == LevelObjectType.Lava) ? lavaNaked : lava;
			break;
		case LevelObjectType.Mine:
			levelObject = mine;
			break;
		case LevelObjectType.Olmec:
			levelObject = olmec;
			break;
		case LevelObjectType.OlmecDoor:
			levelObject = olmecDoor;
			break;
		case LevelObjectType.Static:
			var rows = map.GetLength(0);
			// The topped hedge is used on the last row or when the cell in row y+1 is also Static.
			if (mapCoordinate.y >= rows-1 || map[mapCoordinate.y+1, mapCoordinate.x].type == LevelObjectType.Static)
			{
				levelObject = hedgeTop;
			}
			else
			{				
				levelObject = hedge;
			}
			break;
		case LevelObjectType.Teleport:
			levelObject = teleport;
			position = (mapTile.below) ? Mathy.CoordinateToPosition(gameCoordinate, -1.5f) : Mathy.CoordinateToPosition(gameCoordinate, -0.5f);
			break;
		case LevelObjectType.Toggle:
			levelObject = (mapTile.below) ? togglePit : toggle;
			break;
		case LevelObjectType.VerticalLog:
			levelObject = log;
			break;
		}

		if(levelObject != null)
		{
			// The recorded type is the map tile's type, even when the prefab is a variant such as
			// goalPit or lavaNaked.
			LevelObject lvlObject = new LevelObject(Instantiate(levelObject, position, rotation), type, gameCoordinate);
			objects.Add(lvlObject);
		}

		// Examples: P spawns only a pit, n only a ground tile at -0.5, and B a boulder at -0.5
		// plus a pit.
		if(!mapTile.below && UseGround(type))
		{
			LevelObject lvlObject = new LevelObject(Instantiate(tile, Mathy.CoordinateToPosition(gameCoordinate, -0.5f), Quaternion.identity), LevelObjectType.Nothing, gameCoordinate);
			objects.Add(lvlObject);
		}
		else if(mapTile.below && UseGround(type))
		{
			LevelObject lvlObject = new LevelObject(Instantiate(pit, Mathy.CoordinateToPosition(gameCoordinate), Quaternion.identity), LevelObjectType.Pit, gameCoordinate);
			objects.Add(lvlObject);
		}

		// An olmec door cell also gets a Goal object, placed by the same height rule as goal
		// tiles.
		if(type == LevelObjectType.OlmecDoor)
		{
			Transform goalTransform = mapTile.below ? goalPit : goal;
			Vector3 goalPosition = mapTile.below ? Mathy.CoordinateToPosition(gameCoordinate, -1.5f) : Mathy.CoordinateToPosition(gameCoordinate, -0.5f);
			LevelObject lvlObject = new LevelObject(Instantiate(goalTransform, goalPosition, Quaternion.identity), LevelObjectType.Goal, gameCoordinate);
			objects.Add(lvlObject);
		}

		return objects;
	}

	public LevelObject GetLavaIced(Vector2 coordinate)
	{
		return new LevelObject(Instantiate(lavaIced, Mathy.CoordinateToPosition(coordinate), Quaternion.identity), LevelObjectType.Pit, coordinate);
	}
	
	/// <summary>
	/// These types provide their own floor, so no ground tile or pit is added under them.
	/// </summary>
	private bool UseGround(LevelObjectType type)
	{
		return !(type == LevelObjectType.Goal || type == LevelObjectType.Door || type == LevelObjectType.Lava || type == LevelObjectType.Static || type == LevelObjectType.OlmecDoor || type == LevelObjectType.Teleport);
	}
	
}
