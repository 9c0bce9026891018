/*
 * Defines a 7-by-9 MapTile level whose border is all s tiles and whose whole interior is n tiles,
 * with gold set to 4.
 */
using UnityEngine;
using static LevelBase;

public class Empty : LevelBase {
    public Empty() {
        level = new MapTile[,]
        {
            { s, s, s, s, s, s, s, s, s },
            { s, n, n, n, n, n, n, n, s },
            { s, n, n, n, n, n, n, n, s },
            { s, n, n, n, n, n, n, n, s },
            { s, n, n, n, n, n, n, n, s },
            { s, n, n, n, n, n, n, n, s },
            { s, s, s, s, s, s, s, s, s }
        };
        gold = 4;
    }
}
