using UnityEngine;

// Jumps the player's ship to another location of the scenario's map. The drive charges for its cool down times the
// warp distance; then the hull and shields go into the jump saves and the ship leaves this location's room for the
// destination's (dalvevikNetworkController), where the drive of the ship spawned there puts them back.
public class dalvevikWarpDrive : dalvevikShipComponent
{
	public float warpTimeLeft;
	dalvevikGlobalVariables global;

	public override void Initialize()
	{
		base.Initialize();
		global = dalvevikGlobalVariables.GetSceneGlobalVariables();
		if (global.warpSequenceActivated && parentInterface != null && parentInterface.tag == "LocalPlayer") Arrive();
	}

	// The helm's warp panel on a map: a button for each other location, or the countdown of the jump under way.
	public void DrawWarp(float xScale, float yScale)
	{
		if (!initialized) Initialize();
		dalvevikGameType gameType = global.GetGameType();
		if (gameType == null || !gameType.useMap || gameType.map == null) return;
		GUILayout.BeginArea(new Rect(10f * xScale, Screen.height * 0.3f, 400f * xScale, Screen.height * 0.4f));
		if (warpTimeLeft > 0f) GUILayout.Label("Warp to " + global.nextDesiredLocation + " in " + warpTimeLeft.ToString("0.0") + "s");
		else foreach (dalvevikLocation l in gameType.map.GetLocationDictionary().Values)
			if (l.coords != global.currentCoords && GUILayout.Button("Warp to " + l.title + " (" + l.coords + ")")) StartWarp(l.coords);
		GUILayout.EndArea();
	}

	public void StartWarp(string coords)
	{
		if (!CanActivate() || global.warpSequenceStarted) return;
		ShipConsole.GetSceneShipConsole().PlayButtonPress();
		global.nextDesiredLocation = coords;
		global.warpSequenceStarted = true;
		warpTimeLeft = CalculatedCoolDown() * global.WarpDistance(global.currentCoords, coords);
	}

	public override void HandleUpdate()
	{
		base.HandleUpdate();
		if (warpTimeLeft <= 0f || (warpTimeLeft -= Time.deltaTime) > 0f) return;
		global.warpSequenceActivated = true;
		global.hullBeforeJump = parentStats.healthCurrent;
		dalvevikShield shield = parentInterface.GetTheShield();
		if (shield != null) global.shieldBeforeJump = shield.GetSegmentHealth()[0];
		dalvevikGameService.GetSceneGameService().WebAPI("WarpJump", global.Get("teamName"), parentInterface, "&currentCoords=" + global.currentCoords + "&nextCoords=" + global.nextDesiredLocation);
		ShipConsole.GetSceneShipConsole().warpMode = true;
		dalvevikNetworkController.GetSceneNetworkController().LeaveRoom();
	}

	void Arrive()
	{
		parentStats.healthCurrent = global.hullBeforeJump;
		foreach (dalvevikShield s in parentInterface.GetShields())
		{
			float[] h = s.GetSegmentHealth();
			for (int i = 0; i < h.Length; i++) h[i] = Mathf.Min(s.shieldMax, global.shieldBeforeJump);
		}
		dalvevikGameService.GetSceneGameService().WebAPI("WarpArrive", global.Get("teamName"), parentInterface, "&currentCoords=" + global.currentCoords);
		global.ClearWarp();
	}
}
