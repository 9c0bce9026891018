/*
 * Builds a 7-by-9 MapTile level whose outer ring is all s and whose inner cells mix other
 * LevelBase tiles; gold is set to 4.
 */
using UnityEngine;
using static LevelBase;

public class DevLevel : LevelBase {
    public DevLevel() {
        level = new MapTile[,]
        {
            { s, s, s, s, s, s, s, s, s },
            { s, n, n, n, n, n, n, n, s },
            { s, n, o, L, P, P, P, n, s },
            { s, n, x, Q, O, P, L, n, s },
            { s, n, n, n, P, P, P, n, s },
            { s, n, n, n, M, n, n, n, s },
            { s, s, s, s, s, s, s, s, s }
        };
        gold = 4;
    }
}
