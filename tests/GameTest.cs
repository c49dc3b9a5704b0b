using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game afresh, as a player would: the start's scene, the host started, the
/// local player spawned and two seconds of frames run. The save folder is a new temporary one.
/// </summary>
public abstract class GameTest
{
    protected readonly Scene scene;
    protected readonly PControllerManager player;
    protected readonly string saveDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", saveDir);
        // What a fresh process would hold: the game keeps these across scene loads.
        DebugMenu.ShowDebugMenu = false;
        ContainerManager.debugLog = false;
        scene = Scene.Build();
        scene.StartHost();
        player = scene.SpawnPlayer();
        Engine.Tick(120);
    }

    protected P_PlayerInvController Inv => player.GetComponent<P_PlayerInvController>();

    protected static InputAction Action(string name) => InputSystem.actions.FindAction(name);

    /// <summary>Presses the action for one frame and lets go after it.</summary>
    protected static void Tap(string action, int framesAfter = 2)
    {
        Action(action).Press();
        Engine.Tick();
        Action(action).Release();
        Engine.Tick(framesAfter);
    }

    protected static void Hold(string action, Vector2 value, int frames)
    {
        Action(action).Set(value);
        Engine.Tick(frames);
        Action(action).Set(Vector2.zero);
    }

    /// <summary>Stands the player in front of a piece of the room, facing it.</summary>
    protected void StandBefore(Component piece)
    {
        player.TeleportTo(Scene.StandBefore(piece));
        Engine.Tick(3);
    }

    /// <summary>Spawns an item into the first open hotbar slot, as the debug menu's Items section does.</summary>
    protected void GiveItem(int id, float durability = 1)
    {
        DebugMenu.ShowDebugMenu = true;
        GUI.Type("Id:", id.ToString());
        GUI.Type("Durability:", durability.ToString(System.Globalization.CultureInfo.InvariantCulture));
        Engine.Tick();
        GUI.Click(ItemDefinition.definitions[id].displayName);
        Engine.Tick(3);
        DebugMenu.ShowDebugMenu = false;
    }

    protected Item HotbarItem(int slot) => Inv.hotbar[slot];

    protected string Prompt => scene.interactionDisplay.text.text;
}
