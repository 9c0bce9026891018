// The start: does the engine's part on the stand-in in stubs/. It reads one command a line from
// standard input (up, down, left, right, r, z, m, escape, click NAME, swipe DIRECTION) and, after
// each, runs frames until the animations have settled and prints what the active scene shows.
using System;
using System.Collections.Generic;
using UnityEngine;

var keys = new Dictionary<string, KeyCode>
{
    { "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow }, { "left", KeyCode.LeftArrow }, { "right", KeyCode.RightArrow },
    { "r", KeyCode.R }, { "z", KeyCode.Z }, { "m", KeyCode.M }, { "escape", KeyCode.Escape }
};

Scenes.Register();
Engine.Start("PreGame");
Scenes.Settle();
Console.WriteLine(Scenes.Show());

string line;
while (!Engine.Quit && (line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', 2);
    if (keys.TryGetValue(words[0], out var key))
    {
        Engine.Key(key);
    }
    else if (words[0] == "click" && words.Length == 2)
    {
        if (!Engine.Click(words[1])) Console.WriteLine("Nothing to click: " + words[1]);
    }
    else if (words[0] == "swipe" && words.Length == 2 && Enum.TryParse<TKSwipeDirection>(words[1], true, out var direction))
    {
        TouchKit.Swipe(direction);
    }
    else
    {
        Console.WriteLine("Commands: up, down, left, right, r, z, m, escape, click NAME, swipe left|right|up|down");
        continue;
    }
    Scenes.Settle();
    Console.WriteLine(Scenes.Show());
}
