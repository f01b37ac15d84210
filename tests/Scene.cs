// Test support: each test starts a fresh stand-in engine with its own data folder.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Scene : IDisposable
{
    protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "dalvevik-tests", Guid.NewGuid().ToString("N"));

    protected Scene()
    {
        Engine.Reset(dataFolder);
        Debug.errors.Clear();
        PlayerPrefs.SetInt("networkSystem", (int)dalvevikNetworkController.NetworkSystem.Offline); // tests play offline unless they say otherwise
    }

    StandInServer server;

    /// <summary>Starts the stand-in game server on a free loopback port and points the game's hosts at it.</summary>
    protected StandInServer StartServer()
    {
        server = StandInServer.Start(0, 0);
        WWW.hosts["www.gameservice.example"] = server.BaseUrl;
        WWW.hosts["www.eventapi.example"] = server.BaseUrl;
        return server;
    }

    public virtual void Dispose()
    {
        server?.Stop();
        WWW.hosts.Clear();
        Engine.Reset(dataFolder);
        try { Directory.Delete(dataFolder, true); } catch (IOException) { }
    }

    /// <summary>A GameObject with a child path such as "Model/Antennae".</summary>
    protected static GameObject WithChildren(string name, string path)
    {
        var root = new GameObject(name);
        Transform t = root.transform;
        foreach (string part in path.Split('/'))
        {
            var child = new GameObject(part);
            child.transform.parent = t;
            t = child.transform;
        }
        return root;
    }
}
