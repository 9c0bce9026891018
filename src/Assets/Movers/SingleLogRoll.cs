/*
 * Rolls a single log about a pivot and axis by the per-Update change in a caller-set angle, but
 * first classifies the roll from the log's starting orientation and the roll direction. Only a
 * Reset roll gets the single -90 degree self-turn once the angle passes 45. Every roll then snaps
 * the log to a precomputed endRotation when rotation equals exactly 90, which discards any float
 * drift from the incremental turns. If rotation never hits 90 exactly, no snap happens.
 */
using System;
using UnityEngine;

namespace Assets.Movers
{
    class SingleLogRoll
    {
        private LevelObject lvlObj;
        private float lastRotation;
        private Vector3 point;
        private Vector3 axis;
		private RollType rollType;
		private bool hasTurned;
		private Quaternion endRotation;

        public SingleLogRoll(LevelObject obj, Vector3 point, Vector3 axis, Main.Direction dir)
        {
            this.lvlObj = obj;
            this.point = point;
            this.axis = axis;
            rotation = 0;
            lastRotation = 0;
			hasTurned = false;

			// Unity's Quaternion equality allows a tiny tolerance, so orientations left by earlier
			// snapped rolls still match these cases. A start orientation matching none of the
			// three keeps rollType and endRotation at their defaults.
			if (obj.Object.rotation == Quaternion.identity) {
				if (dir == Main.Direction.Left || dir == Main.Direction.Right) {
					rollType = RollType.Reset;
					endRotation = Quaternion.identity;
				} else {
					rollType = RollType.Other;
					endRotation = Quaternion.Euler (270, 90, 0);
				}
			} else if (obj.Object.rotation == Quaternion.Euler (0, 90, 0)) {
				if (dir == Main.Direction.Up || dir == Main.Direction.Down) {
					rollType = RollType.Reset;
					endRotation = Quaternion.Euler (0, 90, 0);
				} else {
					rollType = RollType.Other;
					endRotation = Quaternion.Euler (270, 90, 0);
				}
			} else if (obj.Object.rotation == Quaternion.Euler (270, 90, 0)) {
				rollType = RollType.Other;
				
				// For a log at (270, 90, 0), Left, Down and Up first re-express its orientation
				// with an equivalent rotation, while Right keeps it. Up or Down rolls then end at
				// identity, and Left or Right rolls end at (0, 90, 0).
				if (dir == Main.Direction.Left) {
						lvlObj.Object.rotation = Quaternion.Euler (90, 90, 0);
				} else if(dir == Main.Direction.Down){
						lvlObj.Object.rotation = Quaternion.Euler (90, 0, 0);
				}else if (dir == Main.Direction.Up){
						lvlObj.Object.rotation = Quaternion.Euler (270, 0, 0);
				}

				if(dir == Main.Direction.Up || dir == Main.Direction.Down){
					endRotation = Quaternion.identity;
				}else{
					endRotation = Quaternion.Euler (0, 90, 0);
				}
			}
        }

        public float rotation { get; set; }

        public void Update()
        {
			if (rotation > 45 && rollType == RollType.Reset && hasTurned == false) {
				hasTurned = true;
				lvlObj.Object.RotateAround(lvlObj.Object.position, axis, -90);
			}

            lvlObj.Object.RotateAround(point, axis, rotation - lastRotation);
            lastRotation = rotation;

            if (rotation == 90)
            {
				lvlObj.Object.rotation = endRotation;
            }
        }
    }
}
