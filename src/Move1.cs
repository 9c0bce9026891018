using UnityEngine;
using static LevelBase;

public class Move1 : LevelBase {
    public Move1() {
        level = new MapTile[,]
        {
            { s, s, s, s, s, s, s, s, s },
            { s, n, n, n, n, n, n, n, s },
            { s, n, n, n, n, n, n, n, s },
            { s, n, x, n, n, n, g, n, s },
            { s, n, n, n, n, n, n, n, s },
            { s, n, n, n, n, n, n, n, s },
            { s, s, s, s, s, s, s, s, s }
        };
        // The first level: the hero rolls four tiles right onto the goal.
        gold = 4;
    }
}
