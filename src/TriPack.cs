using System.Collections.Generic;

public class TriPack : LevelPackBase
{
	public TriPack()
	{
		Levels = new List<LevelBase> { new WannaGoHome() };
	}
}
