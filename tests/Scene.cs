// Test support: each test starts a fresh stand-in engine with its own data folder; the helpers the tests share.
using System;
using System.IO;
using System.Linq;
using PowerUI;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Scene : IDisposable
{
    protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "dalvevik-tests", Guid.NewGuid().ToString("N"));
    protected StandInServer server;
    protected dalvevikGameService gs;
    protected dalvevikNetworkController net;

    protected Scene()
    {
        Engine.Reset(dataFolder);
        Debug.errors.Clear();
        PlayerPrefs.SetInt("networkSystem", (int)dalvevikNetworkController.NetworkSystem.Offline); // tests play offline unless they say otherwise
    }

    /// <summary>Starts the stand-in game server on a free loopback port and points the game's hosts at it.</summary>
    protected StandInServer StartServer()
    {
        server = StandInServer.Start(0, 0);
        WWW.hosts["www.gameservice.example"] = server.BaseUrl;
        WWW.hosts["www.eventapi.example"] = server.BaseUrl;
        return server;
    }

    /// <summary>The server, the network system saved as the menu saves it (none: a new player), the scene controller,
    /// and with menu the main menu; a few frames on.</summary>
    protected void Open(dalvevikNetworkController.NetworkSystem? system, bool menu = false)
    {
        if (server == null) StartServer();
        if (system == null) PlayerPrefs.DeleteKey("networkSystem");
        else PlayerPrefs.SetInt("networkSystem", (int)system);
        if (menu) new GameObject("MainMenu").AddComponent<dalvevikMainMenu>();
        gs = dalvevikGameService.GetSceneGameService();
        net = dalvevikNetworkController.GetSceneNetworkController();
        Engine.Run(5);
    }

    /// <summary>A ship (or other object) from its prefab by the game's spawn path, named by its spawn data; more adds
    /// fields to the data.</summary>
    protected static dalvevikInterface Ship(string prefab, string name, Vector3 at, string more = "")
    {
        GameObject go = dalvevikNetworkController.NetworkInstantiate(prefab, "{\"objectName\":\"" + name + "\"" + more + "}", at,
            Quaternion.identity, dalvevikNetworkController.NetworkLevels.AI, true);
        return go.GetComponent<dalvevikInterface>();
    }

    /// <summary>A ship that a player flies: the game's player data (kind, name, faction), not an NPC's spawn data.</summary>
    protected static dalvevikInterface Player(string name, Vector3 at, int faction = -1, string prefab = "Ships/Ship-Solo")
    {
        return dalvevikNetworkController.NetworkInstantiate(prefab, "Ship\n" + name + "\n" + faction, at, Quaternion.identity,
            dalvevikNetworkController.NetworkLevels.Player, false).GetComponent<dalvevikInterface>();
    }

    protected static bool Shown(string text) { return GUI.screen.Any(i => i.text.Contains(text)); }
    protected static string Text(string id) { return UI.document.getElementById(id).textContent; }
    protected static void Seconds(float s) { Engine.Run((int)(s * 60)); }

    public virtual void Dispose()
    {
        server?.Stop();
        WWW.hosts.Clear();
        Engine.Reset(dataFolder);
        try { Directory.Delete(dataFolder, true); } catch (IOException) { }
    }
}
