/*
 * Moves a level object straight to its destination on the first Update call. Later calls leave it
 * alone, whatever the time property holds.
 */
using System;

using UnityEngine;

namespace Assets.Movers {
	class InstantSlide {
		private LevelObject lvlObj;
		private Vector3 destination;
		private bool moved;

		public InstantSlide(LevelObject obj, Vector3 destination){
			time = 0;
			this.lvlObj = obj;
			this.destination = destination;
			this.moved = false;
		}

		public float time { get; set; }

		public void Update() {
			if (!moved){
				moved = true;
				lvlObj.Object.position = destination;
			}
		}
	}
}
