/*
 * Defines a 7-by-9 MapTile level inside an s border, with P tiles filling columns 2 and 6 in every
 * inner row; gold is set to 20.
 */
using UnityEngine;
using static LevelBase;

public class TransportMaucoon : LevelBase {
    public TransportMaucoon() {
        level = new MapTile[,]
        {
            { s, s, s, s, s, s, s, s, s },
            { s, P, P, n, n, n, P, P, s },
            { s, n, P, n, x, b, P, P, s },
            { s, g, P, n, n, b, P, U, s },
            { s, n, P, n, u, n, P, P, s },
            { s, P, P, n, n, n, P, P, s },
            { s, s, s, s, s, s, s, s, s }
        };
        gold = 20;
    }
}
