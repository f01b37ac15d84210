// AI ships: the controller that hands out targets, the drone, bomb, mine, jammer, transport and turret, spawned from
// their prefabs by the game's own spawn paths and driven through the stand-in loop.
using System.Linq;
using UnityEngine;
using Xunit;

public class AIShipsTests : Scene
{
    /// <summary>
    /// Stores the id as "gameType" in the scene's global variables; tests that skip Board call it
    /// before spawning.
    /// </summary>
    static void GameType(string id) { dalvevikGlobalVariables.GetSceneGlobalVariables().Set("gameType", id); }

    // an offline room with the local player's ship at the origin and its console; actions run in it
    static dalvevikInterface Board()
    {
        dalvevikNetworkController net = dalvevikNetworkController.GetSceneNetworkController();
        Engine.Step();
        // The room is reached only through the loop: after CreateRoom the test runs until InRoom
        // holds, and RunUntil returning false fails the test here.
        net.CreateRoom("ship");
        Assert.True(Engine.RunUntil(() => net.InRoom()));
        dalvevikInterface me = Player("Human-S1", Vector3.zero);
        me.tag = "LocalPlayer";
        ShipConsole.GetSceneShipConsole();
        Engine.Run(3);
        return me;
    }

    /// <summary>
    /// Wraps the JSON list in a new dalvevikGameType under the key "test", parses it by that key,
    /// then advances the loop three times.
    /// </summary>
    static void Act(string script)
    {
        var type = new dalvevikGameType();
        type.actionList["test"] = script;
        dalvevikAction.GetSceneActionController().ParseAction("test", type, null);
        Engine.Run(3);
    }

    /// <summary>
    /// Null when the dalvevikAI holds no target, and the controller test counts these null results.
    /// </summary>
    static GameObject Target(dalvevikInterface i) { return i.GetComponent<dalvevikAI>().targetObject; }
    static float Distance(Component a, Component b) { return Vector3.Distance(a.transform.position, b.transform.position); }

    [Fact]
    public void ControllerHandsIdleEnemiesToPlayersAtMostThreeEachNotCountingTurrets()
    {
        dalvevikInterface me = Board();
        dalvevikInterface kim = Player("Human-S2", new Vector3(20000, 0, 0));
        // Seven drones with at most three per player gives 3 for me and 3 for kim, so exactly 1 is
        // left without a target.
        dalvevikInterface[] drones = Enumerable.Range(0, 7).Select(i => Ship("Aliens/Alien-Solo", "Hive-D" + i, new Vector3(i * 100, 5000, 0))).ToArray();
        // The sentry is checked apart from the drone counts, so me holds it on top of three
        // drones.
        dalvevikInterface sentry = Ship("Aliens/Alien-Sentry", "Hive-T1", new Vector3(0, 0, 1500));
        Engine.Run(310);
        Assert.Same(me.gameObject, Target(sentry));
        Assert.Equal(3, drones.Count(d => Target(d) == me.gameObject));
        Assert.Equal(3, drones.Count(d => Target(d) == kim.gameObject));
        Assert.Equal(1, drones.Count(d => Target(d) == null));
        Assert.Equal(dalvevikAI.State.Attack, drones.First(d => Target(d) != null).GetComponent<dalvevikAI>().state);
    }

    [Fact]
    public void DroneClosesToWeaponRangeAndFires()
    {
        dalvevikInterface me = Board();
        dalvevikInterface drone = Ship("Aliens/Alien-Solo", "Hive-D1", new Vector3(0, 0, 6000));
        // The drone starts 6000 away and must be within 1400..2050 when its first hit is recorded
        // under the id given to Ship.
        Assert.True(Engine.RunUntil(() => me.GetStats().lastObjectIDThatAttackedMe == "Hive-D1", 60 * 90));
        Assert.InRange(Distance(me, drone), 1400f, 2050f);
        Assert.True(me.GetTheShield().GetSegmentHealth()[0] < 500f);
    }

    [Fact]
    public void ARaceShipSpawnedByAnActionIsAnAIShipThatAttacksThePlayer()
    {
        dalvevikInterface me = Board();
        Act("[{\"command\":\"spawn\",\"resource\":\"Red-Solo\",\"name\":\"Davul-R1\",\"position\":\"0,0,6000\",\"findbytag\":\"LocalPlayer\"}]");
        // The object is looked up by the name from the action, and the AIEnemy tag marks it as an
        // AI ship.
        dalvevikInterface red = dalvevikInterface.FindByObjectID("Davul-R1").GetComponent<dalvevikInterface>();
        Assert.Equal("AIEnemy", red.tag);
        Assert.True(Engine.RunUntil(() => me.GetStats().lastObjectIDThatAttackedMe == "Davul-R1", 60 * 90));
        Assert.Same(me.gameObject, Target(red));
    }

    [Fact]
    public void DroneOrderedToWanderLeavesOnALegOfItsOwn()
    {
        Board();
        dalvevikInterface drone = Ship("Aliens/Alien-Solo", "Hive-D1", new Vector3(0, 0, 6000));
        Engine.Run(70);
        // The lower-case prefix must still reach the drone named Hive-D1, so the matching ignores
        // case.
        Act("[{\"command\":\"ai\",\"prefix\":\"hive\",\"behavior\":\"wander\"}]");
        dalvevikAI ai = drone.GetComponent<dalvevikAI>();
        Assert.Equal(dalvevikAI.State.Wander, ai.stateOverride);
        Engine.Run(600);
        Assert.True(ai.IsWandering() && ai.wanderTimeLeft > 0f);
        Assert.InRange(drone.GetEngines()[0].thrustFactor, 0.5f, 0.6f);
        Assert.True(Vector3.Distance(drone.transform.position, new Vector3(0, 0, 6000)) > 100f);
    }

    [Fact]
    public void WanderingDronesPickALegWithAClearPathOverABlockedOne()
    {
        Board();
        // a wall across all beyond z 4500: the legs past it (15-20 km round the origin) are the nearer ones, and blocked
        BoxCollider wall = new GameObject("Wall").AddComponent<BoxCollider>();
        wall.center = new Vector3(0, 0, 4550);
        // A centre of 4550 and a depth of 100 put the wall from z 4500 to 4600, which is 500 past
        // the drones.
        wall.size = new Vector3(100000, 100000, 100);
        // i % 5 and i / 5 make a 5 by 4 grid at z 4000; for example, i = 7 sits at (600, 300,
        // 4000).
        dalvevikInterface[] drones = Enumerable.Range(0, 20).Select(i => Ship("Aliens/Alien-Solo", "Hive-D" + i, new Vector3(i % 5 * 300, i / 5 * 300, 4000))).ToArray();
        Engine.Run(70);
        Act("[{\"command\":\"ai\",\"prefix\":\"hive\",\"behavior\":\"wander\"}]");
        Engine.Run(360);
        // wanderTarget is private, so it is read by reflection; if it were renamed, GetField would
        // give null and GetValue would throw.
        var field = typeof(dalvevikAI).GetField("wanderTarget", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // Each target must lie more than 14000 from the origin and short of the wall's near face
        // at z 4500.
        Assert.All(drones.Select(d => (Vector3)field.GetValue(d.GetComponent<dalvevikAI>())), t => Assert.True(t.magnitude > 14000f && t.z < 4500f));
    }

    [Fact]
    public void DroneScansTractorsCloaksAndDrainsShieldsAtRange()
    {
        dalvevikInterface me = Board();
        dalvevikInterface ms = Ship("Aliens/Alien-Mothership", "Hive-M1", new Vector3(0, 0, 2600));
        // Setting the shield to frequency 3 first lets the mothership's weapon reaching 3 prove
        // that it scanned.
        me.GetTheShield().shieldFrequency = 3;
        Assert.True(Engine.RunUntil(() => ms.GetWeapons()[0].frequency == 3, 60 * 20));
        // A positive coolDownLeft is read as proof that the device was used; the cloak also passes
        // if the ship is cloaked now.
        Assert.True(ms.GetTractors()[0].coolDownLeft > 0f);
        Assert.True(ms.IsCloaked() || ms.GetCloaks()[0].coolDownLeft > 0f);
        Assert.True(ms.GetShieldTransfers()[0].coolDownLeft > 0f);
    }

    [Fact]
    public void DroneUpCloseDropsMinesPushesAndRaisesItsForceFieldWhenHit()
    {
        dalvevikInterface me = Board();
        dalvevikInterface ms = Ship("Aliens/Alien-Mothership", "Hive-M1", new Vector3(0, 0, 1000));
        Engine.Run(120);
        // The hull is lowered directly, with no shot fired, so the force field must react to that
        // drop alone.
        ms.GetStats().healthCurrent = 4000f;
        Assert.True(Engine.RunUntil(() => ms.GetDeflectors()[0].effectTimeLeft > 0f, 60 * 5));
        Assert.True(ms.GetPushForces()[0].coolDownLeft > 0f);
        // The mine is found by its GameObject name, and its object id must start with (DAT), the
        // dropper's id and -Mine.
        Assert.True(Engine.RunUntil(() => GameObject.Find("Alien-Thing-Mine") != null, 60 * 25));
        dalvevikInterface mine = GameObject.Find("Alien-Thing-Mine").GetComponent<dalvevikInterface>();
        Assert.Equal("Hive-M1", mine.createdByTeam);
        Assert.StartsWith("(DAT)Hive-M1-Mine", mine.ObjectID());
    }

    [Fact]
    public void BombFliesIntoItsTargetAndBothLoseTheirHull()
    {
        Board();
        dalvevikInterface ship = Player("Human-S2", new Vector3(0, 0, 9000));
        // The bomb spawns 1000 short of the ship and gets its target only through findbytag
        // EnemyPlayer.
        Act("[{\"command\":\"spawn\",\"resource\":\"Alien-Torpedo\",\"name\":\"Hive-B1\",\"position\":\"0,0,8000\",\"findbytag\":\"EnemyPlayer\"}]");
        dalvevikInterface bomb = dalvevikInterface.FindByObjectID("Hive-B1").GetComponent<dalvevikInterface>();
        Assert.IsType<dalvevikAIBomb>(bomb.GetComponent<dalvevikAI>());
        // These waits rely on == null turning true once an object is destroyed, as Unity's Object
        // equality does.
        Assert.True(Engine.RunUntil(() => ship == null, 60 * 20));
        Assert.True(bomb == null);
    }

    [Fact]
    public void BombDestroysATransportInItsWay()
    {
        GameType("training");
        dalvevikInterface ship = Player("Human-S2", new Vector3(0, 0, 2000));
        // beside the line to the target, so the bomb does not steer round it, but close enough to touch its shield
        dalvevikInterface transport = Ship("Scenarios/TransportShip", "Convoy-1", new Vector3(0, 52, 1000));
        // With its AI off, the transport stays at y 52, beside the bomb's straight path to the
        // ship at z 2000.
        transport.GetComponent<dalvevikAI>().enabled = false;
        dalvevikInterface bomb = Ship("Scenarios/AlienBomb", "Hive-B1", Vector3.zero, ",\"findByTag\":\"EnemyPlayer\"");
        Assert.True(Engine.RunUntil(() => bomb == null, 60 * 20));
        Assert.True(transport == null);
        // The ship keeps its full 1000, which shows the bomb was spent on the transport and never
        // reached the ship.
        Assert.Equal(1000f, ship.GetStats().healthCurrent);
    }

    [Fact]
    public void MineSparesItsDropperCloaksAtOthersAndDetonatesWhenOneComesClose()
    {
        GameType("training");
        dalvevikInterface mine = Ship("Things/Alien-Thing-Mine", "(DAT)Hive-M1-Mine1", Vector3.zero, ",\"createdByTeam\":\"Hive-M1\"");
        dalvevikInterface dropper = Ship("Aliens/Alien-Solo", "Hive-M1", new Vector3(0, 100, 0));
        dropper.GetComponent<dalvevikAI>().enabled = false;
        dalvevikInterface ship = Player("Human-S1", new Vector3(0, 0, 500));
        Engine.Run(30);
        Assert.True(mine.IsCloaked());
        // At 500 the ship is inside the 800 range and would lose 300 * (1 - 500 / 800) = 112.5 in
        // a blast, so 1000 also shows the dropper at 100 did not set the mine off.
        Assert.Equal(1000f, ship.GetStats().healthCurrent);
        ship.transform.position = new Vector3(0, 0, 150);
        Engine.Run(5);
        Assert.True(mine == null);
        // 300 splash damage at 800, less by distance: the ship at 150 takes 243.75, the dropper at 100 takes 262.5
        Assert.Equal(756.25f, ship.GetStats().healthCurrent, 1);
        // The dropper ends at 337.5 after 262.5 of damage, so it started at 600: it is spared as a
        // trigger but not from the blast.
        Assert.Equal(337.5f, dropper.GetStats().healthCurrent, 1);
    }

    [Fact]
    public void JammerJamsTheWeaponsOfShipsInItsRadiusButNotItsOwnTeam()
    {
        GameType("teamwar");
        dalvevikInterface jammer = Ship("Aliens/Alien-SentryII", "Hive-J1", Vector3.zero, ",\"faction\":0");
        dalvevikInterface enemy = Player("Human-S1", new Vector3(0, 0, 3000), 1);
        dalvevikInterface friend = Player("Human-S2", new Vector3(0, 0, -3000), 0);
        dalvevikInterface far = Player("Human-S3", new Vector3(0, 9000, 0), 1);
        // inside the jammer's sphere, a mine whose own sphere holds no ship stays uncloaked
        dalvevikInterface mine = Ship("Things/Alien-Thing-Mine", "Mine-1", new Vector3(3000, 0, 0), ",\"faction\":1");
        Engine.Run(10);
        Assert.False(mine.IsCloaked());
        Assert.True(enemy.GetWeapons()[0].jamTimeLeft > 0f);
        Assert.Equal(0f, friend.GetWeapons()[0].jamTimeLeft);
        // far is given the same 1 as the enemy, so its zero comes from range alone: it is 9000
        // away against the enemy's 3000.
        Assert.Equal(0f, far.GetWeapons()[0].jamTimeLeft);
        enemy.SendData("w|t|0|Hive-J1");
        enemy.SendData("w|f|0");
        // After the two messages sent as the enemy's input, its weapon 0 must still be Unlocked.
        Assert.Equal(dalvevikWeapon.LockStatus.Unlocked, enemy.GetWeapons()[0].lockStatus);
    }

    [Fact]
    public void TransportFliesOutWarpsAndVanishes()
    {
        dalvevikInterface transport = Ship("Scenarios/TransportShip", "Convoy-1", new Vector3(0, 0, 29700));
        dalvevikAITransport ai = transport.GetComponent<dalvevikAITransport>();
        Engine.Run(60);
        // The transport starts 29700 out on z, and after 60 steps it has 1 to 300 left before its
        // warp.
        Assert.InRange(ai.DistanceUntilWarp(), 1f, 300f);
        // Drag reaching 0 is taken as the start of the warp, at which point DistanceUntilWarp must
        // read exactly 0.
        Assert.True(Engine.RunUntil(() => transport.rigidbody.drag == 0f, 60 * 10));
        Assert.Equal(0f, ai.DistanceUntilWarp());
        Assert.True(Engine.RunUntil(() => transport == null, 60 * 20));
    }

    [Fact]
    public void WarpOutOrderSendsATransportAwayAtOnce()
    {
        Board();
        Act("[{\"command\":\"spawn\",\"resource\":\"Transport\",\"name\":\"Convoy-1\",\"position\":\"0,0,2000\",\"group\":\"convoy\"}]");
        dalvevikInterface transport = dalvevikInterface.FindByObjectID("Convoy-1").GetComponent<dalvevikInterface>();
        Engine.Run(70);
        // With more than 20000 left, vanishing within the 60 * 20 limit depends on the warpout
        // order, which shows as State.Forward in stateOverride.
        Assert.True(transport.GetComponent<dalvevikAITransport>().DistanceUntilWarp() > 20000f);
        Act("[{\"command\":\"ai\",\"group\":\"convoy\",\"behavior\":\"warpout\"}]");
        Assert.Equal(dalvevikAI.State.Forward, transport.GetComponent<dalvevikAI>().stateOverride);
        Assert.True(Engine.RunUntil(() => transport == null, 60 * 20));
    }

    [Fact]
    public void TurretAimsAtItsTargetAndFires()
    {
        GameType("training");
        dalvevikInterface sentry = Ship("Aliens/Alien-Sentry", "Hive-T1", Vector3.zero);
        dalvevikInterface ship = Player("Human-S1", new Vector3(0, 0, -2000));
        Assert.True(Engine.RunUntil(() => ship.GetStats().lastObjectIDThatAttackedMe == "Hive-T1", 60 * 15));
        Assert.Same(ship.transform, sentry.GetComponent<Turret>().target);
        // The ship lies straight along -z, so a dot above 0.99 means the sentry faces within about
        // 8.1 degrees of it.
        Assert.True(Vector3.Dot(sentry.transform.forward, Vector3.back) > 0.99f);
    }
}
