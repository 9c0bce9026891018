/*
 * A level pack whose constructor lists two levels, in play order.
 */
using System.Collections.Generic;

public class SecondPack : LevelPackBase
{
	public SecondPack()
	{
		Levels = new List<LevelBase> { new Meh(), new ZipZap() };
	}
}
