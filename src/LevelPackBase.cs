/*
 * Holds a pack's ordered list of levels; subclasses fill it through the protected setter.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelPackBase
{
	protected List<LevelBase> levels;

	public List<LevelBase> Levels {
		get { return levels; }
		protected set { levels = value; }	
	}


}
