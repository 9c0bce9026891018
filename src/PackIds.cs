/*
 * Maps each level pack class to a short id by its exact runtime type. Any type missing from the
 * table, including a subclass of a listed pack, gets string.Empty.
 */
using System;
using System.Collections.Generic;

class PackIds {
	private static readonly Dictionary<Type, string> idDic = new Dictionary<Type, string>{
		{typeof(OriginalPack), "ori"},
		{typeof(SecondPack), "sec"},
		{typeof(TriPack), "tri"},
		{typeof(FourthPack), "fur"},
		{typeof(FivePack), "fiv"},
		{typeof(TestPack), "tst"}
	};

	public static string GetIdFromLevelPack (LevelPackBase lvlPack)
	{
		var id = string.Empty;
		var type = lvlPack.GetType ();
		if (idDic.ContainsKey (type))
			id = idDic [type];

		return id;
	}
}
