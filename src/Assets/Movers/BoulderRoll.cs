/*
 * Rolls a level object about a fixed pivot and axis by the change in the caller-set rotation angle
 * on each Update. Once the angle passes 45, it also adds a single -90 degree turn about the
 * object's own centre.
 */
using System;

using UnityEngine;

namespace Assets.Movers {
	class BoulderRoll {
		private LevelObject lvlObj;
		private float lastRotation;
		private Vector3 point;
		private Vector3 axis;
		private bool hasTurned;

		public BoulderRoll (LevelObject lvlObj, Vector3 point, Vector3 axis)
		{
			this.lvlObj = lvlObj;
			this.point = point;
			this.axis = axis;
			rotation = 0;
			lastRotation = 0;
			hasTurned = false;
		}

		public float rotation { get; set; }

		public void Update () {
			if (rotation > 45 && hasTurned == false) {
				hasTurned = true;
				lvlObj.Object.RotateAround(lvlObj.Object.position, axis, -90);
			}

			lvlObj.Object.RotateAround (point, axis, rotation - lastRotation);
			lastRotation = rotation;
		}
	}
}
