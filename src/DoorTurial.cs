/*
 * Defines a 7-by-9 MapTile level whose column 4 is all s like the border, separating a 5-by-3 area
 * on the left from a 3-by-3 area on the right; gold is 45.
 */
using UnityEngine;
using static LevelBase;

public class DoorTurial : LevelBase {
    public DoorTurial() {
        level = new MapTile[,]
        {
            { s, s, s, s, s, s, s, s, s },
            { s, n, g, n, s, s, s, s, s },
            { s, n, n, n, s, n, n, n, s },
            { s, m, d, m, s, n, t, n, s },
            { s, n, x, n, s, n, n, b, s },
            { s, n, n, n, s, s, s, s, s },
            { s, s, s, s, s, s, s, s, s }
        };
        gold = 45;
    }
}
