/*
 * A networked capture point. When a player ship enters its trigger, the gate recolors its five
 * mesh parts to that player's faction. If the player belongs to the local team and is its captain,
 * the gate stores the faction in the current instance's name-value pairs under the current
 * coordinates, then runs RPCPickup on the other clients and locally. RPCPickup sets the faction,
 * starts the trigger cooldown and starts the lock countdown. Update ticks both down and calls
 * AddLock once the countdown reaches zero. Initialize runs lazily from Start or Update and
 * restores a stored faction when the scene loads.
 */
using UnityEngine;

public class dalvevikAlienGate : MonoBehaviour {
	
	public Vector3 rotateSpeed;
	/// <summary>
	/// Indexed by the color index from GetColor (0 white, 1 yellow, 2 red, 3 green, 4 blue), in the
	/// same order as the mr slots. SetDefaultColors reads indices 0 to 4, so at least five entries
	/// are needed.
	/// </summary>
	public Material[] raceMaterial;
	
	public AudioClip lockSound;
	
	// Private variables
	
	bool initialized = false;
	
	dalvevikGlobalVariables dalvevikGlobal = null;
	dalvevikAudioController dalvevikAudio = null;
	dalvevikNetworkController dalvevikNet = null;
	dalvevikNetworkProperties dalvevikNetProp = null;
	
	dalvevikGameService gs = null;
	PhotonView pv = null;
	MeshRenderer[] mr = null;
	
	public AudioClip switchSound;
	
	/// <summary>
	/// Seconds after a pickup during which OnTriggerEnter ignores every entry.
	/// </summary>
	float triggerDelay = 5.0f;
	float triggerDelayLeft = 0.0f;
	
	/// <summary>
	/// -1 means uncaptured; any value of 0 or more is a faction number, not a color index.
	/// </summary>
	int currentFaction = -1;
	/// <summary>
	/// Seconds from a pickup until AddLock runs.
	/// </summary>
	float lockCountDown = 3.0f;
	float lockCountDownLeft = 0.0f;
	
	public int GetFaction() {
		return currentFaction;
	}
	
	void Initialize() {
		
		dalvevikGlobal = dalvevikGlobalVariables.GetSceneGlobalVariables();
		dalvevikAudio = dalvevikAudioController.GetSceneAudioController();
		dalvevikNet = dalvevikNetworkController.GetSceneNetworkController();
		dalvevikNetProp = dalvevikNetworkProperties.GetSceneNetworkProperties();
		gs = dalvevikGameService.GetSceneGameService();
		pv = this.GetComponent<PhotonView>();
		
		// The child names fix which renderer slot gets raceMaterial[i] in SetDefaultColors; a
		// missing child throws here and leaves initialized false.
		Transform gateModel = this.transform.Find("Model");
		mr = new MeshRenderer[5];
		mr[0] = gateModel.Find("0-White").GetComponent<MeshRenderer>();
		mr[1] = gateModel.Find("1-Yellow").GetComponent<MeshRenderer>();
		mr[2] = gateModel.Find("2-Red").GetComponent<MeshRenderer>();
		mr[3] = gateModel.Find("3-Green").GetComponent<MeshRenderer>();
		mr[4] = gateModel.Find("4-Blue").GetComponent<MeshRenderer>();
		
		currentFaction = -1;
		
		SetDefaultColors();
		
		// The stored value is the faction number that OnTriggerEnter wrote as a string. For
		// example, a stored "2" gives currentFaction 2, colored through GetColor(2). A non-numeric
		// or negative value leaves the default colors.
		dalvevikInstance instance = gs.FindInstance(dalvevikGlobal.currentInstance);
		if (instance != null && instance.nvp.ContainsKey((dalvevikGlobal.currentCoords))) {
			int pFaction = -1;
			if (!int.TryParse(instance.nvp[dalvevikGlobal.currentCoords], out pFaction)) {
				pFaction = -1;
			}
			if (pFaction >= 0) {
				currentFaction = pFaction;
				SetCaptureColors(GetColor(pFaction));
			}
		}
		
		initialized = true;
	}
	
	public void SetDefaultColors() {
		for (int i=0; i<5; ++i) {
			mr[i].material = raceMaterial[i];
		}
	}
	
	/// <summary>
	/// Takes a color index from GetColor, not a faction number, and gives all five parts the same
	/// material; a negative value restores the per-part defaults.
	/// </summary>
	public void SetCaptureColors(int faction) {
		if (faction < 0) {
			SetDefaultColors();
			return;
		}
		for (int i=0; i<5; ++i) {
			mr[i].material = raceMaterial[faction];
		}
	}
	
	void Start () {
		if (!initialized) {
			Initialize();
		}
	}
	
	void Update () {
		
		if (!initialized) {
			Initialize();
		}
		
		// Countdown for locking
		if (lockCountDownLeft > 0.0f) {
			// The clamp stops the value at 0, after which the outer check fails, so AddLock runs
			// once per pickup.
			lockCountDownLeft = Mathf.Clamp(lockCountDownLeft - Time.deltaTime, 0.0f, lockCountDown);
			if (lockCountDownLeft <= 0.0f) {
				AddLock();	
			}
		}
		
		// Decay cool down for touch spamming
		triggerDelayLeft = Mathf.Clamp(triggerDelayLeft - Time.deltaTime, 0.0f, triggerDelay);
		
		// Restarts the attached looping sound whenever it has stopped and holds it at full volume.
		if (this.audio != null) {
			if (!this.audio.isPlaying) {
				this.audio.loop = true;
				this.audio.Play();
			}
			this.audio.volume = 1.0f;	
		}
		
		// Only the owner of the PhotonView rotates the gate.
		if (!pv.isMine) {
			return;	
		}
		if (rotateSpeed == Vector3.zero) {
			return;	
		}
		
		this.transform.Rotate(Time.deltaTime * rotateSpeed.x, Time.deltaTime * rotateSpeed.y, Time.deltaTime * rotateSpeed.z);
		
	}
	
	void OnTriggerEnter(Collider other) {
		
		if (triggerDelayLeft > 0.0f) {
			return;	
		}
		
		dalvevikStats otherStats = dalvevikStats.GetObjectStats(other.gameObject);
		if (otherStats == null) {
			return;
		}
		
		// Check tags for being a player
		string tag = otherStats.gameObject.tag;
		if (!tag.Contains("Player")) {
			return;	
		}
		
		dalvevikInterface otherInterface = otherStats.gameObject.GetComponent<dalvevikInterface>();
		// Every client recolors for any entering player, but currentFaction changes only in
		// RPCPickup.
		SetCaptureColors(GetColor(otherInterface.currentFaction));
		
		// Check if it is our own player
		string teamName = dalvevikGlobal.Get("teamName");
		if (otherStats.objectName != teamName) { // not our player, probably an enemy
			return;
		}
		
		// At this point, we are talking about our own player
		dalvevikTeam team = dalvevikTeam.FindTeam(dalvevikNetProp, teamName);
		if (team == null) {
			return;
		}
		
		// Only the captain's client writes the capture and sends the RPC.
		if (team.captain != dalvevikNetworkController.GetPlayerName()) {
			return; // cannot pickup because not captain
		}
		
		gs.RequestInstanceSetNVP(dalvevikGlobal.currentInstance, dalvevikGlobal.currentCoords, otherInterface.currentFaction.ToString());
		
		// RPC
		if (pv != null) {
			// PhotonTargets.Others excludes the sender, so the direct call below applies the
			// pickup locally.
			pv.RPC("RPCPickup", PhotonTargets.Others, new object[]{otherStats.objectName, otherInterface.currentFaction});
		}
		
		// RPC self
		RPCPickup(otherStats.objectName, otherInterface.currentFaction);
		
	}
	
	/// <summary>
	/// Maps a faction number to a material index through the team name in the current game type.
	/// For example, with teamNameList ["Red","Blue"], faction 1 gives "blue" and returns 4. Other
	/// names fall back to the faction number, which must then be a valid raceMaterial index.
	/// playerFaction must be a valid teamNameList index.
	/// </summary>
	int GetColor(int playerFaction) {
		
		dalvevikGameType currentType = dalvevikGlobal.GetGameType();
		
		string teamName = currentType.teamNameList[playerFaction].ToLower();
		if (teamName == "white") {
			return 0;	
		}
		if (teamName == "yellow") {
			return 1;	
		}
		if (teamName == "red") {
			return 2;	
		}
		if (teamName == "green") {
			return 3;	
		}
		if (teamName == "blue") {
			return 4;	
		}
		
		return playerFaction;
	}
	
	[RPC]
	public void RPCPickup(string objectName, int faction) {
		
		dalvevikAudio.PlaySoundEffect(switchSound, this.transform.position);
		
		GameObject go = dalvevikInterface.FindByObjectID(objectName);
			
		currentFaction = faction;
		SetCaptureColors(GetColor(faction));
		Debug.Log("AlienGate: captured by " + objectName + " for faction " + faction + ", " + mr[0].sharedMaterial.name);
		
		// Check against trigger delay
		triggerDelayLeft = triggerDelay;
		
		gs.InstancePingTimeSet(2.0f);
		
		// Give locks
		lockCountDownLeft = lockCountDown;
		
	}
	
	void AddLock() {
		
		dalvevikAudio.PlaySoundEffect(lockSound, this.transform.position);
		
		if (!dalvevikNetworkController.IsMaster()) {
			return;	
		}
		
		Vector3 pos = Vector3.zero;
		Quaternion rot = Quaternion.identity;
		
		// The lock uses the gate's coordinate key with "_lock" appended.
		string coord = dalvevikGlobal.currentCoords + "_lock";
		
		// Newline-separated spawn arguments: the type, the coordinate key, the capturing faction,
		// then two 250 values that the trailing comment names as destruct and build time.
		string lockArgs = "Lock" + "\n"
						+ coord + "\n"
						+ currentFaction.ToString() + "\n"
						+ 250.0f.ToString() + "\n"
						+ 250.0f.ToString() + "\n"; // Destruct, Buildtime
		
		GameObject go = dalvevikNetworkController.NetworkInstantiate(dalvevikGlobalVariables.resourceEnvironmentAlienGateLock, lockArgs, pos, rot, dalvevikNetworkController.NetworkLevels.AI, true);
		
	}

}
