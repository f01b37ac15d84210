// Weapons, damage and ship abilities: rounds with homing and splash, phased targets, beams, the push force, the ram,
// the multi-effect and hazards, each driven by the ships' own messages.
using UnityEngine;
using Xunit;

public class WeaponsTests : Scene
{
    /// <summary>
    /// Health of the first shield segment; an unhit segment reads 500 in these tests.
    /// </summary>
    static float Segment(dalvevikInterface i) { return i.GetTheShield().GetSegmentHealth()[0]; }

    // weapon n of a locks on b, and fires once locked
    static void LockAndFire(dalvevikInterface a, dalvevikInterface b, int n)
    {
        // Unlike the ship-model helper, this one asserts nothing; it just waits 70 runs for the
        // lock and then fires again.
        a.SendData("w|t|" + n + "|" + b.ObjectID());
        a.SendData("w|f|" + n);
        Engine.Run(70);
        a.SendData("w|f|" + n);
    }

    [Fact]
    public void TorpedoFliesHomesAndTakesTheShieldThenTheHullWithSplashAround()
    {
        dalvevikInterface ship = Player("Human-S1", Vector3.zero);
        dalvevikInterface red = Ship("Reds/Red-Solo", "Davul-S1", new Vector3(0, 0, 1000));
        // A second red ship 90 above the target, close enough to catch the splash.
        dalvevikInterface near = Ship("Reds/Red-Solo", "Davul-S2", new Vector3(0, 90, 1000));
        Engine.Run(2);
        // With dps at 0 and the segment pinned at 30, the hull's share of the hit can be worked
        // out.
        red.GetTheShield().dps = 0f;
        red.GetTheShield().GetSegmentHealth()[0] = 30f;
        LockAndFire(ship, red, 1);
        // Weapon 1's strength, read after firing, is the damage the asserts below work from.
        float damage = ship.GetWeapons()[1].CalculatedStrength();
        dalvevikProjectile round = Object.FindObjectOfType<dalvevikProjectile>();
        Assert.NotNull(round);
        // After ten runs the round has travelled past z 50 but has not hit anything yet.
        Engine.Run(10);
        Assert.True(round.transform.position.z > 50f);
        Assert.Equal(1000f, red.GetStats().healthCurrent);
        // the target moves off the round's line; the round turns after it
        red.transform.position = new Vector3(80, 0, 1000);
        // RunUntil returns false if the round has not landed within 240 runs.
        Assert.True(Engine.RunUntil(() => round == null, 240));
        Engine.Run(2);
        Assert.Equal(0f, Segment(red));
        // Say damage is 100: the shield takes 30, so the hull ends at 930, and the range allows up
        // to 20 more.
        Assert.InRange(red.GetStats().healthCurrent, 1000f - damage + 30f - 20f, 1000f - damage + 30f);
        Assert.Equal("Human-S1", red.GetStats().lastObjectIDThatDamagedMe);
        // Splash reaches the neighbour's shield but not its hull, and the firing ship is
        // untouched.
        Assert.True(Segment(near) < 500f);
        Assert.Equal(1000f, near.GetStats().healthCurrent);
        Assert.Equal(1000f, ship.GetStats().healthCurrent);
    }

    [Fact]
    public void APhasedTargetLetsTheRoundThrough()
    {
        dalvevikInterface ship = Player("Human-S1", Vector3.zero);
        dalvevikInterface yellow = Ship("Yellows/Yellow-Solo", "Karn-S1", new Vector3(0, 0, 1000));
        Engine.Run(2);
        LockAndFire(ship, yellow, 1);
        Assert.NotNull(Object.FindObjectOfType<dalvevikProjectile>());
        // Phasing is switched on right after launch, while the round is still on its way.
        yellow.SendData("k|a|0");
        Assert.True(yellow.IsPhased());
        // After 540 runs the round is gone, and the target's shield and hull are still full at 500
        // and 1000.
        Engine.Run(540);
        Assert.Null(Object.FindObjectOfType<dalvevikProjectile>());
        Assert.Equal(500f, Segment(yellow));
        Assert.Equal(1000f, yellow.GetStats().healthCurrent);
    }

    [Fact]
    public void ARoundWithNoParentHitsAndItsTriggerShovesBeforeStart()
    {
        dalvevikInterface ship = Player("Human-S1", Vector3.zero);
        dalvevikInterface red = Ship("Reds/Red-Solo", "Davul-S1", new Vector3(0, 0, 1000));
        Engine.Run(2);
        LockAndFire(ship, red, 1);
        dalvevikProjectile round = Object.FindObjectOfType<dalvevikProjectile>();
        // With its parent cleared, the round still hits and damages the shield.
        round.SetupParent(null);
        Assert.True(Engine.RunUntil(() => round == null, 240));
        Assert.True(Segment(red) < 500f);

        // a new round's trigger touches a ship before its first frame
        GameObject fresh = (GameObject)Object.Instantiate(Resources.Load("Weapons/Torpedo"), new Vector3(0, 500, 0), Quaternion.identity);
        // The trigger message is sent by hand straight after Instantiate, before the round has had
        // a single step.
        fresh.transform.Find("Trigger").SendMessage("OnTriggerEnter", ship.GetComponentInChildren<Collider>());
        Engine.Step();
        // The shove shows as z velocity above 1 after one step.
        Assert.True(ship.rigidbody.velocity.z > 1f);
    }

    [Fact]
    public void BeamShowsFadesAndWidens()
    {
        dalvevikInterface ship = Player("Human-S1", Vector3.zero);
        dalvevikInterface red = Ship("Reds/Red-Solo", "Davul-S1", new Vector3(0, 0, 500));
        Engine.Run(2);
        LockAndFire(ship, red, 0);
        LineRenderer lr = ship.GetComponentInChildren<LineRenderer>();
        Engine.Run(1);
        Assert.True(lr.enabled);
        // Width and tint alpha are sampled one run after the shot, so there is something to
        // compare with later.
        float width = lr.startWidth, alpha = lr.material.GetColor("_TintColor").a;
        Engine.Run(12);
        // Twelve runs later the beam is wider and more faded; twenty more and it is switched off.
        Assert.True(lr.startWidth > width && width > 2f);
        Assert.True(lr.material.GetColor("_TintColor").a < alpha);
        Engine.Run(20);
        Assert.False(lr.enabled);
    }

    [Fact]
    public void PushForcePushesTheShipsInItsRangeAway()
    {
        dalvevikInterface blue = Player("Vell-S1", Vector3.zero, -1, "Blues/Blue-Solo");
        dalvevikInterface near = Player("Davul-S1", new Vector3(0, 0, 200), -1, "Reds/Red-Solo");
        dalvevikInterface far = Player("Davul-S2", new Vector3(-800, 0, 0), -1, "Reds/Red-Solo");
        Engine.Run(2);
        Assert.True(blue.HasPushForce());
        // Push force 0 is activated: the ship at 200 is pushed past 240, the one 800 away stays
        // exactly where it was, and the pusher does not move.
        blue.SendData("o", "a", 0f);
        Engine.Run(60);
        Assert.True(near.transform.position.z > 240f);
        Assert.Equal(new Vector3(-800, 0, 0), far.transform.position);
        Assert.Equal(Vector3.zero, blue.transform.position);
        // Right after use, the push force cannot be activated again.
        Assert.False(blue.GetPushForces()[0].CanActivate());
    }

    [Fact]
    public void RamHullShowsAndCollidesOnlyWhileActive()
    {
        dalvevikInterface red = Ship("Reds/Red-Solo", "Davul-S1", Vector3.zero);
        dalvevikInterface other = Ship("Yellows/Yellow-Solo", "Karn-S1", new Vector3(0, 0, 26));
        Engine.Run(2);
        Transform hull = red.transform.Find("Ram/Ram-Hull");
        // The ram hull's collider and renderer start off, so the yellow ship 26 away stays exactly
        // at 26.
        Assert.False(hull.collider.enabled || hull.GetComponent<MeshRenderer>().enabled);
        Engine.Run(5);
        Assert.Equal(26f, other.transform.position.z, 3);
        // Activation turns on the collider and the renderer together, and within five runs the
        // hull pushes the other ship past 27.
        red.SendData("n|a|0");
        Assert.True(hull.collider.enabled && hull.GetComponent<MeshRenderer>().enabled);
        Engine.Run(5);
        Assert.True(other.transform.position.z > 27f);
        // After 300 more runs both are switched off again.
        Engine.Run(300);
        Assert.False(hull.collider.enabled || hull.GetComponent<MeshRenderer>().enabled);
    }

    [Fact]
    public void MultiEffectSpawnsItsEffectOnTheShipsInRange()
    {
        dalvevikInterface green = Ship("Greens/Green-Solo", "Tor-S1", Vector3.zero);
        dalvevikInterface near = Ship("Reds/Red-Solo", "Davul-S1", new Vector3(0, 0, 500));
        dalvevikInterface far = Ship("Reds/Red-Solo", "Davul-S2", new Vector3(0, 0, 1500));
        Engine.Run(2);
        // The effect jams the weapons of ships in range: more than 4 for the ship at 500, none for
        // the ship at 1500, and none for the caster.
        green.SendData("u|a|0");
        Engine.Run(2);
        Assert.True(near.GetWeapons()[0].jamTimeLeft > 4f);
        Assert.Equal(0f, far.GetWeapons()[0].jamTimeLeft);
        Assert.Equal(0f, green.GetWeapons()[0].jamTimeLeft);
        Engine.Run(60);
        // After 60 runs no effect object is left.
        Assert.Null(Object.FindObjectOfType<dalvevikMultiEffect>());
    }

    [Fact]
    public void MultiEffectWithACommandSendsItToItsOwnShipInstead()
    {
        dalvevikInterface green = Ship("Greens/Green-Solo", "Tor-S1", Vector3.zero);
        Engine.Run(2);
        // With dataTosend set, activation sends this command to the green ship itself, read back
        // as thrust factor 1, and no effect object remains.
        green.GetComponent<dalvevikMultiEffectControl>().dataTosend = "e|f|1";
        green.SendData("u|a|0");
        Engine.Run(2);
        Assert.Equal(1f, green.GetEngines()[0].GetThrustFactor());
        Assert.Null(Object.FindObjectOfType<dalvevikMultiEffect>());
    }

    [Fact]
    public void HazardKillsTheShipsThatSeeItEveryFourSecondsAndTouchingItKills()
    {
        Object.Instantiate(Resources.Load("Environment/SpaceAnomoly"), Vector3.zero, Quaternion.identity);
        dalvevikInterface open = Player("Davul-S1", new Vector3(0, 0, 600), -1, "Reds/Red-Solo");
        dalvevikInterface hidden = Player("Davul-S2", new Vector3(0, 0, 900), -1, "Reds/Red-Solo");
        dalvevikInterface toucher = Player("Human-S1", new Vector3(0, 0, -300));
        Engine.Run(2);
        // the first sweep found every shield up; then two shields go down
        open.SendData("s|a|Shield|0");
        hidden.SendData("s|a|Shield|0");
        // The open ship is still there after 200 runs and gone after 250, so the next sweep falls
        // between the two checks.
        Engine.Run(200);
        Assert.True(open != null);
        Engine.Run(50);
        Assert.True(open == null);
        // The ship at 900 survives that sweep even with its shield down.
        Assert.True(hidden != null);
        Assert.True(toucher != null);
        // The human ship at -300 flies forward at full thrust and dies on contact, with 600 runs
        // as the limit.
        toucher.SendData("e", "f", 1f);
        Assert.True(Engine.RunUntil(() => toucher == null, 600));
    }

    [Fact]
    public void ALoweredShieldLetsTheRoundHitTheHull()
    {
        dalvevikInterface ship = Player("Human-S1", Vector3.zero);
        dalvevikInterface red = Ship("Reds/Red-Solo", "Davul-S1", new Vector3(0, 0, 1000));
        Engine.Run(2);
        // With the shield lowered first, the segment stays at 500 and the hull loses more than 80.
        red.SendData("s|a|Shield|0");
        LockAndFire(ship, red, 1);
        Engine.Run(200);
        Assert.Equal(500f, Segment(red));
        Assert.True(red.GetStats().healthCurrent < 1000f - 80f);
    }
}
