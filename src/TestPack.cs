using System.Collections.Generic;

public class TestPack : LevelPackBase
{
	public TestPack()
	{
		Levels = new List<LevelBase> { new DevLevel(), new AssetTest(), new TeleTest(), new SoundTest(), new Empty() };
	}
}
