// The ship model: ships from their prefabs, their systems, the AI on them, and the messages that drive them.
using UnityEngine;
using Xunit;

public class ShipModelTests : Scene
{
    /// <summary>
    /// Shorthand for the ship's shield, which these tests read and also preset directly rather than
    /// through messages.
    /// </summary>
    static dalvevikShield Shield(dalvevikInterface i) { return i.GetTheShield(); }

    [Fact]
    public void AiPicksTheNearestShipItsRaceRulesAllowAndAimsItsWeapons()
    {
        // A findByTag entry appended to the spawn data, so the alien looks for targets carrying
        // any of these pipe-separated tags; the good-guy tags come from the AI class itself.
        string findBy = ", \"findByTag\":\"" + dalvevikAI.allTheGoodGuys + "|AIEnemy|AIAlly\"";
        dalvevikInterface alien = Ship("Aliens/Alien-Solo", "Hive-S1", Vector3.zero, findBy);
        // At 100 this alien sits between the first alien and the red ship at 300, so a plain
        // nearest-ship rule would pick it instead of the red ship.
        Ship("Aliens/Alien-Solo", "Hive-S2", new Vector3(0, 0, 100));
        dalvevikInterface red = Ship("Reds/Red-Solo", "Davul-S1", new Vector3(0, 0, 300));
        // The player at -600 is the farthest candidate, so it is not chosen either.
        Player("Human-S1", new Vector3(0, 0, -600));
        // Two runs let the spawned ships finish their setup before the AI is driven by hand.
        Engine.Run(2);
        dalvevikAI ai = alien.GetComponent<dalvevikAI>();
        // Called directly, so the target choice is checked on its own without waiting for the AI
        // to run it.
        ai.FindNewTarget();
        // the nearer alien is a friend, so the red ship is the nearest allowed target
        Assert.Same(red.gameObject, ai.targetObject);
        // The asserts after this call show that UpdateTarget hands the chosen target to weapon 0
        // and puts the AI into the Attack state.
        ai.UpdateTarget();
        Assert.Same(red.gameObject, alien.GetWeapons()[0].targetObject);
        Assert.Equal(dalvevikAI.State.Attack, ai.state);
    }

    // A fires its first weapon at B: the first "w|f|0" starts the lock, the one after the lock time fires.
    static void LockAndFire(dalvevikInterface a, dalvevikInterface b)
    {
        // Sets weapon 0's target by the other ship's object ID, in the same pipe-separated message
        // form the other tests send.
        a.SendData("w|t|0|" + b.ObjectID());
        a.SendData("w|f|0");
        // The first fire only starts the lock, so the status is Locking and nothing has been fired
        // yet.
        Assert.Equal(dalvevikWeapon.LockStatus.Locking, a.GetWeapons()[0].GetLockStatus());
        // Seventy runs outlast the lock time, after which the weapon reports Locked.
        Engine.Run(70);
        Assert.Equal(dalvevikWeapon.LockStatus.Locked, a.GetWeapons()[0].lockStatus);
        // The same fire command, sent through the three-argument overload; with the lock now held,
        // this one shoots.
        a.SendData("w", "f", 0f);
    }

    [Fact]
    public void WeaponLocksAndFiresAndTheShieldTakesTheHitBeforeTheHull()
    {
        dalvevikInterface ship = Player("Human-S1", Vector3.zero);
        dalvevikInterface red = Ship("Reds/Red-Solo", "Davul-S1", new Vector3(0, 0, 500));
        Engine.Run(2);
        // The first segment is pinned at 20 and dps at 0, which fixes the numbers the asserts work
        // from.
        Shield(red).GetSegmentHealth()[0] = 20f;
        Shield(red).dps = 0f;
        LockAndFire(ship, red);
        // 50 damage: 20 to the shield, 30 to the hull; the beam shows the shot
        Assert.Equal(0f, Shield(red).GetSegmentHealth()[0], 3);
        // A Red-Solo starts with 1000 hull, so 1000 - 30 = 970.
        Assert.Equal(970f, red.GetStats().healthCurrent, 3);
        Assert.Equal("Human-S1", red.GetStats().lastObjectIDThatDamagedMe);
        // The beam's line renderer is still enabled right after the shot.
        Assert.True(ship.GetComponentInChildren<LineRenderer>().enabled);
        // Straight after firing, the weapon cannot fire again.
        Assert.False(ship.GetWeapons()[0].CanFire());
    }

    [Fact]
    public void WeaponTunedToTheShieldFrequencyHitsTheHull()
    {
        dalvevikInterface ship = Player("Human-S1", Vector3.zero);
        dalvevikInterface red = Ship("Reds/Red-Solo", "Davul-S1", new Vector3(0, 0, 500));
        Engine.Run(2);
        // Tunes weapon 0 to the target shield's current frequency before the lock.
        ship.SendData("w", "q", "0", Shield(red).shieldFrequency);
        LockAndFire(ship, red);
        // A tuned shot passes the shield: the segment keeps its full 500 and the hull takes all
        // 50, so 1000 - 50 = 950.
        Assert.Equal(500f, Shield(red).GetSegmentHealth()[0], 3);
        Assert.Equal(950f, red.GetStats().healthCurrent, 3);
    }

    [Fact]
    public void JammedWeaponCannotLockUntilTheJamEnds()
    {
        dalvevikInterface ship = Player("Human-S1", Vector3.zero);
        dalvevikInterface red = Ship("Reds/Red-Solo", "Davul-S1", new Vector3(0, 0, 500));
        Engine.Run(2);
        ship.SendData("w|t|0|Davul-S1");
        // The jam comes before the fire, so the fire is refused and the lock never starts.
        ship.SendData("w|j|3");
        ship.SendData("w|f|0");
        Assert.Equal(dalvevikWeapon.LockStatus.Unlocked, ship.GetWeapons()[0].lockStatus);
        // After 185 runs the jam has run out, and a second fire starts locking as normal.
        Engine.Run(185);
        ship.SendData("w|f|0");
        Assert.Equal(dalvevikWeapon.LockStatus.Locking, ship.GetWeapons()[0].lockStatus);
    }

    [Fact]
    public void ShieldFrequencyChangesAfterItsDelay()
    {
        dalvevikInterface ship = Player("Human-S1", Vector3.zero);
        Engine.Run(2);
        dalvevikShield shield = Shield(ship);
        int before = shield.shieldFrequency;
        // foundShieldFreq is set before ModulateShield is called; once the change lands it is
        // reset to false, as the last assert shows.
        shield.foundShieldFreq = true;
        shield.ModulateShield();
        // The new frequency waits in nextShieldFrequency and is not applied yet.
        int next = shield.nextShieldFrequency;
        Assert.NotEqual(before, next);
        // After 240 runs the old frequency still holds and some delay remains.
        Engine.Run(240);
        Assert.Equal(before, shield.shieldFrequency);
        Assert.True(shield.timeToChangeFrequencyLeft > 0f);
        // Eighty more runs complete the delay: the new frequency is applied and
        // nextShieldFrequency goes back to -1.
        Engine.Run(80);
        Assert.Equal(next, shield.shieldFrequency);
        Assert.Equal(-1, shield.nextShieldFrequency);
        Assert.False(shield.foundShieldFreq);
    }

    [Fact]
    public void InstantDeathDestroysAndDespawnRemoves()
    {
        dalvevikInterface a = Ship("Aliens/Alien-Solo", "Hive-S1", Vector3.zero);
        dalvevikInterface b = Ship("Aliens/Alien-Solo", "Hive-S2", new Vector3(0, 0, 500));
        Engine.Run(2);
        // RemoteSendData applies the message as if it had come from the network; the ship is not
        // destroyed on the spot.
        a.RemoteSendData("a|i");
        // Unity's overloaded == reports a destroyed object as null, so a != null here shows the
        // destruction is deferred.
        Assert.True(a != null);
        Engine.Run(2);
        Assert.True(a == null);
        // This command removes the ship within one step and also takes its ID out of the lookup.
        b.RemoteSendData("a|v");
        Engine.Step();
        Assert.True(b == null);
        Assert.Null(dalvevikInterface.FindByObjectID("Hive-S2"));
    }

    [Fact]
    public void EngineMovesItsShipForwardByItsThrustFactor()
    {
        dalvevikInterface full = Player("Human-S1", Vector3.zero);
        dalvevikInterface half = Player("Human-S2", new Vector3(1000, 0, 0));
        // Turned 90 degrees about y, this ship faces +x, so its travel is read from x.
        half.transform.rotation = Quaternion.Euler(0, 90, 0);
        Engine.Run(2);
        // Full thrust is sent through the float overload; the half-thrust ship gets the string
        // form.
        full.SendData("e", "f", 1f);
        half.SendData("e|f|0.5");
        Engine.Run(120);
        float d = full.transform.position.z;
        Assert.True(d > 50f);
        // Half thrust covers half the distance: if the full ship reaches z 80, the half ship moves
        // 40 along x from its start at 1000.
        Assert.Equal(d / 2f, half.transform.position.x - 1000f, 0);
        Assert.Equal(dalvevikEngine.EngineState.On, full.GetEngines()[0].engineState);
        // the helm's turn vector: yaw right
        full.GetEngines()[0].SetTurn(new Vector3(1, 0, 0));
        Engine.Run(60);
        // The test expects a turn of 60 degrees about y after 60 runs at this turn vector.
        Assert.Equal(60f, full.transform.eulerAngles.y, 0);
    }

    [Fact]
    public void AiTurnsOnWhoeverShootsItAndTheNearestShipIsKeptOtherwise()
    {
        dalvevikInterface alien = Ship("Aliens/Alien-Solo", "Hive-S1", new Vector3(0, 0, 500));
        dalvevikInterface far = Ship("Reds/Red-Solo", "Davul-S1", new Vector3(0, 0, 2000));
        dalvevikInterface ship = Player("Human-S1", Vector3.zero);
        Engine.Run(2);
        dalvevikAI ai = alien.GetComponent<dalvevikAI>();
        // The AI is first aimed at the red ship 2000 away, so any later switch can only come from
        // being attacked.
        ai.targetObject = far.gameObject;
        ai.UpdateTarget();
        LockAndFire(ship, alien);
        // The attacker's ID is recorded on the alien when the hit lands, before the AI reacts.
        Assert.Equal("Human-S1", alien.GetStats().lastObjectIDThatAttackedMe);
        // the drone, idle at the start, sleeps its 5 s before it answers
        Engine.Run(300);
        // After the wait, both the AI and its first weapon target the attacker instead of the far
        // ship.
        Assert.Same(ship.gameObject, ai.targetObject);
        Assert.Same(ship.gameObject, alien.GetWeapons()[0].targetObject);
    }

    [Fact]
    public void SpawnDataGivesIdentityAndMessagesGoToTheControllingClient()
    {
        // Spawn data: a marker line and a spawn command, followed by the object ID, group, find-by
        // tag and label colour on their own lines, which the asserts below read back.
        string gm = "***GMSPAWN***\nspawn|Alien-Solo|r|0,0,0|0,0,0|g1|#00ff00|AIEnemy\nHive-S7\ng1\nEnemyPlayer\n#00ff00\n";
        dalvevikInterface alien = dalvevikNetworkController.NetworkInstantiate("Aliens/Alien-Solo", gm, Vector3.zero, Quaternion.identity,
            dalvevikNetworkController.NetworkLevels.AI, true).GetComponent<dalvevikInterface>();
        Engine.Run(2);
        Assert.Equal("Hive-S7", alien.ObjectID());
        Assert.Equal("Alien-Solo", alien.name);
        Assert.Equal("g1", alien.group);
        Assert.Equal("EnemyPlayer", alien.GetComponent<dalvevikAI>().GetFindByTag());
        Assert.Equal("#00ff00", alien.GetStats().labelColor);
        // Lookup by object ID ignores case: hive-s7 finds Hive-S7.
        Assert.Same(alien.gameObject, dalvevikInterface.FindByObjectID("hive-s7"));
        // A remote message sets the AI's state override, here to Creep.
        alien.RemoteSendData("a|c|f");
        Assert.Equal(dalvevikAI.State.Creep, alien.GetComponent<dalvevikAI>().stateOverride);
    }

    [Fact]
    public void MessagesForAShipRunByAnotherPlayerGoToThatPlayer()
    {
        dalvevikNetworkController net = dalvevikNetworkController.GetSceneNetworkController();
        Engine.Step();
        // After switching to the Internet system, the test waits for the lobby before it creates a
        // room.
        net.SetNetworkSystem(dalvevikNetworkController.NetworkSystem.Internet);
        Assert.True(Engine.RunUntil(() => PhotonNetwork.insideLobby));
        net.CreateRoom("ship");
        Assert.True(Engine.RunUntil(() => net.InRoom()));
        // A remote player joins and instantiates a ship it owns, so this client does not control
        // that ship.
        PhotonPlayer kim = PhotonCloud.AddRemotePlayer("Kim");
        GameObject go = PhotonCloud.RemoteInstantiate(kim, "Ships/Ship-Solo", Vector3.zero, Quaternion.identity, new object[] { "Kim's ship" });
        dalvevikInterface kims = go.GetComponent<dalvevikInterface>();
        Engine.Run(2);
        Assert.False(kims.IControlThis());
        // A damage message for a ship controlled elsewhere leaves the local hull at 1000; the
        // message is forwarded instead.
        kims.RemoteSendData("Hive-S1", "d", "p", "Ship-Solo", 40f, "AIEnemy");
        Assert.Equal(1000f, kims.GetStats().healthCurrent);
        // The forwarded RPC is addressed to the owning player alone, its arguments joined into one
        // pipe string: the command, then the sender ID, then the rest.
        PhotonCloud.Message m = PhotonCloud.sentToOthers.Find(x => x.method == "RPCData");
        Assert.Same(kim, m.receiver);
        Assert.Equal("d|p|Hive-S1|Ship-Solo|40|AIEnemy", m.args[0]);
        // what Kim's client sends to this client's AI ship is carried out here
        GameObject alien = PhotonNetwork.InstantiateSceneObject("Aliens/Alien-Solo", Vector3.zero, Quaternion.identity, 0, null);
        Engine.Run(2);
        PhotonCloud.RemoteRPC(alien.GetComponent<PhotonView>().viewID, "RPCData", kim, "a|c|a");
        Assert.Equal(dalvevikAI.State.Attack, alien.GetComponent<dalvevikAI>().stateOverride);
    }
}
