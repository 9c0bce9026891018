/*
 * A level pack whose constructor sets an empty level list.
 */
using System.Collections.Generic;

public class FivePack : LevelPackBase
{
	public FivePack()
	{
		Levels = new List<LevelBase> {};
	}
}
