/*
 * Defines a 7-by-9 MapTile level inside an s border, with row 4 ending in three L tiles before the
 * border; gold is set to 59.
 */
using UnityEngine;
using static LevelBase;

public class TeleTest : LevelBase {
    public TeleTest() {
        level = new MapTile[,]
        {
            { s, s, s, s, s, s, s, s, s },
            { s, n, n, n, n, n, n, q, s },
            { s, n, k, b, n, n, r, n, s },
            { s, n, u, o, x, h, u, n, s },
            { s, n, n, n, n, L, L, L, s },
            { s, n, n, n, n, n, n, n, s },
            { s, s, s, s, s, s, s, s, s }
        };
        gold = 59;
    }
}
