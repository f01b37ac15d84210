// The start program: does the Unity player's part. It sets up the stand-in engine, creates the opening scene's first
// object, runs frames and follows an input script (a file named on the command line, or stdin), printing the screen.
//   frames N | wait SECONDS | click TEXT-OR-NAME[#N] (an IMGUI control, the Nth that matches, else a HUD element by id, value or text) | type NAME TEXT | key KEY | hold KEY | release KEY
//   axis NAME VALUE | button NAME 0|1 | mouse X Y [0|1] | room NAME GAMETYPE TEAMLIST [SCENARIO.json] | peer PREFAB X Y Z | print | quit        (lines starting with # are comments)
// Options: --width W --height H --url "?name=value&..." (the page address the game reads its query string from).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

static class Program
{
    const string OpeningScene = "dalvevikMainMenu";

    static int Main(string[] args)
    {
        string scriptFile = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--width") Screen.width = int.Parse(args[++i]);
            else if (args[i] == "--height") Screen.height = int.Parse(args[++i]);
            else if (args[i] == "--url") Application.srcValue = Application.absoluteURL = args[++i];
            else scriptFile = args[i];
        }
        Engine.Reset();
        System.Reflection.Assembly.Load("Game"); // the opening scene is found by name in the game's assembly
        Type opening = Engine.FindType(OpeningScene);
        if (opening != null) new GameObject("MainMenu").AddComponent(opening);
        else Console.WriteLine("(the build does not hold " + OpeningScene + " yet: the scene starts empty)");
        // Leaving the game loads the menu level (0) again; the game level's objects come from the game's own code.
        Engine.levelLoader = level => { if (level == "0" && opening != null) new GameObject("MainMenu").AddComponent(opening); };
        Engine.Step();

        TextReader script = scriptFile == null ? Console.In : new StreamReader(scriptFile);
        string line, last = "";
        while (!Engine.quitRequested && (line = script.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            last = line;
            try { Run(line); }
            catch (Exception e) { Console.WriteLine("  (" + e.Message + ")"); }
        }
        if (!Engine.quitRequested && last != "print") Print();
        Console.WriteLine(Engine.quitRequested ? "(the game quit)" : "(end of script)");
        return 0;
    }

    static void Run(string line)
    {
        string[] w = line.Split(new[] { ' ' }, 2);
        string rest = w.Length > 1 ? w[1].Trim() : "";
        string[] two = rest.Split(new[] { ' ' }, 2);
        switch (w[0].ToLowerInvariant())
        {
            case "frames": Engine.Run(int.Parse(rest)); break;
            case "wait": // the seconds pass on the wall clock as well: each frame waits for its time
                DateTime start = DateTime.Now;
                for (int i = 1; i <= Mathf.CeilToInt(float.Parse(rest, CultureInfo.InvariantCulture) / Engine.frameTime) && !Engine.quitRequested; i++)
                {
                    Engine.Step();
                    TimeSpan ahead = start.AddSeconds(i * Engine.frameTime) - DateTime.Now;
                    if (ahead > TimeSpan.Zero) System.Threading.Thread.Sleep(ahead);
                }
                break;
            case "click":
                GUI.Click(rest);
                Engine.Step();
                if (!GUI.lastInputDelivered && !PowerUI.UI.Click(rest)) Console.WriteLine("  (nothing on the screen answers to '" + rest + "')");
                break;
            case "type":
                GUI.Type(two[0], two.Length > 1 ? two[1] : "");
                Engine.Step();
                PowerUI.Element input = GUI.lastInputDelivered || PowerUI.UI.document == null ? null : PowerUI.UI.document.getElementById(two[0]);
                if (input != null) input.value = two.Length > 1 ? two[1] : ""; // else a HUD input by its id
                else if (!GUI.lastInputDelivered) Console.WriteLine("  (no field named '" + two[0] + "')");
                break;
            case "key": InputFeed.Tap(Key(rest)); Engine.Step(); break;
            case "hold": InputFeed.Key(Key(rest), true); break;
            case "release": InputFeed.Key(Key(rest), false); break;
            case "axis": InputFeed.Axis(rest.Substring(0, rest.LastIndexOf(' ')), float.Parse(rest.Substring(rest.LastIndexOf(' ') + 1), CultureInfo.InvariantCulture)); break;
            case "button": InputFeed.Button(two[0], two[1] == "1"); break;
            case "mouse":
                string[] m = rest.Split(' ');
                InputFeed.Mouse(float.Parse(m[0], CultureInfo.InvariantCulture), float.Parse(m[1], CultureInfo.InvariantCulture), m.Length > 2 && m[2] == "1");
                break;
            case "pad": OuyaSDK.pads.Add(rest); break; // plugs in a pad: its sticks and buttons are the axis and button commands
            case "print": Print(); break;
            case "room": // a ship room of other players, listed in the lobby: room NAME GAMETYPE TEAMLIST-JSON [CUSTOM-SCENARIO.json]
                string[] r = rest.Split(new[] { ' ' }, 3);
                string teams = r.Length > 2 ? r[2] : "";
                var props = new ExitGames.Client.Photon.Hashtable { { "gameType", r[1] } };
                if (teams.EndsWith(".json")) // the room flies a custom scenario, packed as the game packs it
                {
                    byte[] raw = dalvevikGlobalVariables.GetBytes(File.ReadAllText(teams.Substring(teams.LastIndexOf(' ') + 1)).Trim());
                    props["customJSON"] = dalvevikGlobalVariables.CompressBytes(raw);
                    props["customJSONSize"] = raw.Length;
                    teams = teams.Substring(0, Math.Max(0, teams.LastIndexOf(' ')));
                }
                props["teamList"] = teams;
                PhotonCloud.CreateRemoteRoom(r[0], props, 1);
                break;
            case "peer": // another player's ship in this online room: peer PREFAB X Y Z (it appears, or its owner moves it there)
                string[] q = rest.Split(' ');
                var at = new Vector3(float.Parse(q[1], CultureInfo.InvariantCulture), float.Parse(q[2], CultureInfo.InvariantCulture), float.Parse(q[3], CultureInfo.InvariantCulture));
                if (peerShip == null) peerShip = PhotonCloud.RemoteInstantiate(PhotonCloud.AddRemotePlayer("Peer"), q[0], at, Quaternion.identity, new object[] { "Ship\nPeer\n-1" }).GetComponent<PhotonView>();
                else PhotonCloud.RemoteSerialize(peerShip.viewID, at, Quaternion.identity, Vector3.zero, Vector3.zero);
                break;
            case "quit": Engine.quitRequested = true; break;
            default: Console.WriteLine("  (unknown command)"); break;
        }
    }

    static PhotonView peerShip;

    static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

    static void Print()
    {
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "--- screen at frame {0}, {1:0.00} s ---", Time.frameCount, Time.time));
        foreach (ScreenItem item in GUI.screen) Console.WriteLine(item);
        if (PowerUI.UI.document != null)
        {
            Console.WriteLine("--- HUD ---");
            foreach (string text in PowerUI.UI.ScreenText()) Console.WriteLine(text);
        }
        Console.WriteLine("---");
    }
}
