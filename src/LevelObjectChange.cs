using System;
using UnityEngine;

/// <summary>
/// This is the snapshot of one object that LevelObject.GetState takes and an undo restores.
/// </summary>
public class LevelObjectChange
{
	public LevelObject Object;
	public Vector3 Position;
	public Quaternion Rotation;
	public bool Active;
	public Guid GroupId;
	public Change ChangedBy;
}

public enum Change
{
	Other,
	Slide,
	Roll,
	Drop,
	Teleport,
	Spawn
}

public enum StateChangeType
{
	Move,
	Resolved
}
