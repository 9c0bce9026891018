/*
 * Groups snapshots of the level objects affected by one change and tags them with the change type;
 * Add records each object's current transform, active flag and group id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StateChange
{
	public StateChangeType Type;
	
	public StateChange(StateChangeType type)
	{
		this.Type = type;
		ChangedObjects = new List<LevelObjectChange>();
	}

	public List<LevelObjectChange> ChangedObjects { get; private set; }	
	
	public void Add(LevelObject lvlObject, Change change)
	{
		ChangedObjects.Add(LevelObject.GetState(lvlObject, change));
	}
	
	public int Count()
	{
		return ChangedObjects.Count;
	}
}
