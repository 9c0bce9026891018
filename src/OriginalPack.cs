/*
 * A level pack whose constructor lists three levels, in play order.
 */
using System.Collections.Generic;

public class OriginalPack : LevelPackBase
{
	public OriginalPack()
	{
		Levels = new List<LevelBase> { new Move1(), new DontOpen(), new DoorTurial() };
	}
}
