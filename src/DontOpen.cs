/*
 * Defines a 7-by-9 MapTile level where column 7, not only the border, is all s, leaving a 5-by-6
 * inner area; gold is 45.
 */
using UnityEngine;
using static LevelBase;

public class DontOpen : LevelBase {
    public DontOpen() {
        level = new MapTile[,]
        {
            { s, s, s, s, s, s, s, s, s },
            { s, n, x, n, t, n, n, s, s },
            { s, n, n, n, n, n, n, s, s },
            { s, n, v, n, n, n, d, s, s },
            { s, n, v, n, n, n, n, s, s },
            { s, n, n, n, n, n, g, s, s },
            { s, s, s, s, s, s, s, s, s }
        };
        gold = 45;
    }
}
