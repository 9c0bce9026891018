/*
 * Public data holder for one map cell: its level object type and a below flag.
 */
using UnityEngine;

public class MapTile {
	public LevelObjectType type;
	public bool below;
}
