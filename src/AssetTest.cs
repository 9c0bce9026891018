/*
 * Defines a 7-row by 9-column MapTile level using LevelBase tiles brought in through using static,
 * with an s border and gold set to 23.
 */
using UnityEngine;
using static LevelBase;

public class AssetTest : LevelBase {
    public AssetTest() {
        level = new MapTile[,]
        {
            { s, s, s, s, s, s, s, s, s },
            { s, g, n, v, n, P, P, P, s },
            { s, n, u, v, n, b, P, P, s },
            { s, n, n, v, n, P, B, U, s },
            { s, n, x, w, n, L, P, P, s },
            { s, n, n, n, n, P, R, P, s },
            { s, s, s, s, s, s, s, s, s }
        };
        gold = 23;
    }
}
