/*
 * Defines a 7-by-9 MapTile level with an s border and an unbroken row of P tiles across row 2;
 * gold is set to 40.
 */
using UnityEngine;
using static LevelBase;

public class SoundTest : LevelBase {
    public SoundTest() {
        level = new MapTile[,]
        {
            { s, s, s, s, s, s, s, s, s },
            { s, n, n, e, n, n, n, P, s },
            { s, P, P, P, P, P, P, P, s },
            { s, e, V, P, n, B, P, n, s },
            { s, n, V, P, n, P, P, g, s },
            { s, n, X, P, n, P, P, n, s },
            { s, s, s, s, s, s, s, s, s }
        };
        gold = 40;
    }
}
