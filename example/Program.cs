// The start: builds the scene, starts the host, spawns the local player and runs two seconds of
// frames, then one frame per line of standard input. A line lists the actions held in that frame,
// separated by spaces: a button by its name (Select, Sprint, Hotbar2), a value as Name=x,y
// (Move=0,1, Look=30,0, Point=960,540). An empty line holds nothing.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

public static class Program
{
    public static int Main()
    {
        var scene = Scene.Build();
        scene.StartHost();
        scene.SpawnPlayer();
        Engine.Tick(120);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Hold(line);
            Engine.Tick();
        }
        return 0;
    }

    /// <summary>Holds the listed actions for the next frame and lets go of all others.</summary>
    public static void Hold(string line)
    {
        var held = line.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(t => t.Split('='))
            .ToDictionary(t => t[0], t => t.Length > 1 ? t[1] : null);
        foreach (var name in held.Keys) InputSystem.actions.FindAction(name);
        foreach (var action in InputSystem.actions.All.ToList())
        {
            if (!held.TryGetValue(action.name, out var value))
            {
                action.Release();
                action.Set(Vector2.zero);
            }
            else if (value == null)
            {
                action.Press();
            }
            else
            {
                var xy = value.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                action.Set(new Vector2(xy[0], xy.Length > 1 ? xy[1] : 0));
            }
        }
    }
}
