/*
 * Defines a 7-by-9 MapTile level inside an s border, with P tiles filling column 4 in every inner
 * row; gold is set to 66.
 */
using UnityEngine;
using static LevelBase;

public class WannaGoHome : LevelBase {
    public WannaGoHome() {
        level = new MapTile[,]
        {
            { s, s, s, s, s, s, s, s, s },
            { s, X, R, R, P, e, n, n, s },
            { s, n, R, R, P, n, k, n, s },
            { s, u, R, R, P, U, O, Q, s },
            { s, n, R, R, P, L, L, L, s },
            { s, R, R, R, P, L, L, L, s },
            { s, s, s, s, s, s, s, s, s }
        };
        gold = 66;
    }
}
