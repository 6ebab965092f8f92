using System;
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test loads the example's scene and plays it through typed lines, as a player would.
/// </summary>
public abstract class Play
{
    protected readonly GameScene scene;
    readonly StringWriter output = new StringWriter();

    protected Play()
    {
        Console.SetOut(output);
        UnityEngine.Random.InitState(7);
        scene = GameScene.Load();
    }

    protected void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            scene.Command(line);
        }
    }

    protected static PlayerController Host => GameScene.Player(0);

    protected static PlayerController Opponent => GameScene.Player(1);

    protected void HostAndJoin()
    {
        Do("host", "wait 1", "join", "wait 2");
    }

    /// <summary>
    /// How many lines starting so were printed (a sound played, a log) since the last call.
    /// </summary>
    protected int Printed(string start)
    {
        string[] lines = output.ToString().Split('\n');
        output.GetStringBuilder().Clear();
        return lines.Count(l => l.StartsWith(start));
    }

    protected static void WaitFor(Func<bool> condition)
    {
        for (int frame = 0; !condition(); frame++)
        {
            Assert.True(frame < 6000, "waited 100 s of frames");
            Engine.Step();
        }
    }

    protected static SyncList<GameObject> Powers => PowerSpawner.Instance.powersInventory;

    /// <summary>
    /// Waits for a power of type T within reach, moves the other powers out of reach, and grabs it
    /// with I into the first free slot.
    /// </summary>
    protected T Grab<T>() where T : Power
    {
        Vector3 outOfReach = new Vector3(500f, 0f, 500f);
        Func<T, bool> free = p => p != null && !p.isGrabbed && p.transform.position != outOfReach;
        WaitFor(() => Powers.Any(p => free(p.GetComponent<T>())));
        T power = Powers.Select(p => p.GetComponent<T>()).First(free);
        foreach (GameObject other in Powers.Where(p => p != power.gameObject && !p.GetComponent<Power>().isGrabbed))
        {
            other.transform.position = outOfReach;
        }
        Do("hold I", "wait 2", "release I");
        Assert.True(power.isGrabbed);
        return power;
    }
}
