/*
 * Defines a 7-by-9 MapTile level inside an s border, with row 5 holding P tiles in columns 1
 * through 5; gold is set to 62.
 */
using UnityEngine;
using static LevelBase;

public class ZipZap : LevelBase {
    public ZipZap() {
        level = new MapTile[,]
        {
            { s, s, s, s, s, s, s, s, s },
            { s, u, n, P, P, n, n, n, s },
            { s, x, n, P, P, Q, o, n, s },
            { s, P, P, R, O, O, P, P, s },
            { s, P, P, U, P, P, k, n, s },
            { s, P, P, P, P, P, n, n, s },
            { s, s, s, s, s, s, s, s, s }
        };
        gold = 62;
    }
}
