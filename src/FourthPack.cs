/*
 * A level pack whose constructor sets a list holding one level.
 */
using System.Collections.Generic;

public class FourthPack : LevelPackBase
{
	public FourthPack()
	{
		Levels = new List<LevelBase> { new TransportMaucoon() };
	}
}
