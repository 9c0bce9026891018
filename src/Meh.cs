/*
 * Defines a 7-by-9 MapTile level bordered by s, with s also at column 7 in rows 1, 4 and 5; gold
 * is set to 14.
 */
using UnityEngine;
using static LevelBase;

public class Meh : LevelBase {
    public Meh() {
        level = new MapTile[,]
        {
            { s, s, s, s, s, s, s, s, s },
            { s, P, P, P, P, P, P, s, s },
            { s, P, e, P, e, n, v, n, s },
            { s, P, B, X, K, n, v, n, s },
            { s, P, P, P, P, P, P, s, s },
            { s, n, g, n, P, P, P, s, s },
            { s, s, s, s, s, s, s, s, s }
        };
        gold = 14;
    }
}
