/*
 * Runs a ship's AI from Unity's frame callbacks. Update counts down a set of timers, checks for
 * obstacles every frame, and calls RunAI every quarter second unless Sleep is holding it; RunAI
 * may switch the target to whatever last attacked or damaged the ship. Targets come from
 * FindNewTarget, which searches by name or by a pipe-separated tag list, filters through
 * IgnoreTarget and ranks by the race table in GetNewBehavior. UpdateTarget then pushes the
 * target's ID to the ship's devices through its dalvevikInterface. MoveTowardsTarget sets thrust
 * while FixedUpdate turns the first engine, and only the instance IControlThis approves runs any
 * of this.
 */
using UnityEngine;
using System.Collections.Generic;

public class dalvevikAI : MonoBehaviour {

	/// <summary>
	/// Fallback radius. AvoidObstacles and OnDrawGizmos use it when the measured radius is at or
	/// below 1, and Radius uses it when its computed value is below 1.
	/// </summary>
	private const float MINRADIUS = 25f;

	public bool useAIControllerTargeting = true;
	public GameObject targetObject;

	public enum TargetPreference {Closest, Random};
	/// <summary>
	/// FindNewTarget forces this to Closest whenever the ship has a non-empty createdByTeam, so
	/// Random only applies to ships without one.
	/// </summary>
	public TargetPreference targetPreference;

	/// <summary>
	/// Pipe-separated tag list read by GameObjectsByTagList. When it is empty, the tag search in
	/// FindNewTarget yields no target.
	/// </summary>
	public string findByTag = string.Empty;

	/// <summary>
	/// When non-empty, FindNewTarget matches only objectName, ignoring case, and never falls back
	/// to the tag search. GetNewBehavior also lets this named object be attacked even when it is an
	/// Ally or Neutral.
	/// </summary>
	public string findByTargetName = string.Empty;

	public dalvevikStats	targetObjectStats;
	/// <summary>
	/// Kept in step with targetObject by UpdateFromTargetObject. It is empty when there is no
	/// target or the target has no dalvevikStats, and RunAI compares attacker IDs against it.
	/// </summary>
	private string targetObjectID;
	public dalvevikInterface targetObjectInterface;
	private dalvevikNetworkProperties dalvevikNetProp;
	/// <summary>
	/// RunAI only retargets to the last attacker or damager when this is set, dontAttack is clear
	/// and no Forward or Waypoint override is active.
	/// </summary>
	public bool changeTargetIfAttacked;

	public dalvevikStats	stats;
	public dalvevikInterface targetInterface;
	public dalvevikWeapon[] weapons;
	public dalvevikShield[] shields;
	public dalvevikEngine[] engines;
	public dalvevikHack[] hacks;
	public dalvevikTractorBeam[] tractors;
	public dalvevikCloak[] cloaks;
	public dalvevikScanner[] scanners;
	public dalvevikShieldTransfer[] shieldTransfers;
	public dalvevikDropAThing[] dropAThings;

	/// <summary>
	/// These maximums are also the ceilings of the clamps in Update. For example, Sleep(8) is cut
	/// to 5 on the next frame, because the countdown is clamped to timeLeftForSleepMax.
	/// </summary>
	private float timeLeftForSleepMax = 5f;
	private float timeLeftForPrimaryWeaponSleepMax = 4f;
	private float timeLeftForSecondaryWeaponSleepMax = 15f;
	private float timeLeftForTirtiaryWeaponSleepMax = 30f;
	protected float timeLeftForScannerSleepMax = 30f;

	private ShipConsole sc;

	private bool initialized;
	/// <summary>
	/// While this is above zero RunAI is skipped, but obstacle checks in Update and steering in
	/// FixedUpdate keep running.
	/// </summary>
	public float timeLeftForSleep;
	private float timeLeftForPrimaryWeaponSleep;
	private float timeLeftForSecondaryWeaponSleep;
	private float timeLeftForTirtiaryWeaponSleep;
	protected float timeLeftForScannerSleep;
	public bool rotateShieldIfFound = true;

	/// <summary>
	/// Latch for ActivateShields. Only the first call sends activation commands, and nothing in
	/// this class clears it again.
	/// </summary>
	public bool activatedShields;

	public bool dontAttack;
	public bool avoidObstacles = true;

	/// <summary>
	/// Interval in seconds between RunAI calls. aiUpdateLeft is reset to it each time RunAI runs.
	/// </summary>
	private float aiUpdate = 0.25f;
	private float aiUpdateLeft;
	/// <summary>
	/// -1 means not yet measured. Radius caches its result here once the value exceeds 1.
	/// </summary>
	protected float myRadius = -1f;

	public bool primaryWeaponSleep = true;

	public bool debugRays;

	protected string ignorePrefix = string.Empty;

	public enum AvoidType {All, AsteroidsAndStations};
	public AvoidType avoidType;

	public State state;
	/// <summary>
	/// Initialize sets datSleepLeft to a random value between 10 and this, and Update counts it
	/// down with this as the ceiling.
	/// </summary>
	protected float datSleep = 20f;
	protected float datSleepLeft = 10f;

	/// <summary>
	/// Counted down in Update, with wanderTime as the ceiling. wanderTarget left at Vector3.zero is
	/// treated as unset by OnDrawGizmos.
	/// </summary>
	public float wanderTimeLeft;
	protected Vector3 wanderTarget = Vector3.zero;
	/// <summary>
	/// Static, so the turn rate passed to TurnTowards is shared by every AI instance.
	/// </summary>
	public static float turnTowardsSpeed = 0.01f;
	public float wanderTime = 60f;

	public float stateSwitchTime = 30f;
	/// <summary>
	/// UpdateTarget resets this to stateSwitchTime each time a target is applied.
	/// </summary>
	public float stateSwitchTimeLeft = 10f;
	private float closeEnough = 200f;
	/// <summary>
	/// Thrust factor that FixedUpdate sends while an obstacle is being avoided.
	/// </summary>
	private float safeVelocity = 0.5f;

	/// <summary>
	/// Set in the too-close branch of MoveTowardsTarget when an AIAlly target is still beyond 0.8 ×
	/// obstacleCheckLength. While it is set, half thrust is kept until the distance drops to 0.4 ×
	/// obstacleCheckLength.
	/// </summary>
	private bool closingOnMovingTarget;
	/// <summary>
	/// Written by TurnTowardsTarget and read by FixedUpdate to decide whether to steer toward the
	/// wander target or the target object.
	/// </summary>
	private bool turnTowardsTarget;
	private GameObject lastAvoidedObject;

	private float timeForDetectLeft;
	private float timeForDetect = 1f;

	/// <summary>
	/// The avoidance countdown is clamped to 5 s while avoiding and to 1 s otherwise. A fresh hit
	/// sets it to 5, so an active avoidance keeps its safe point for up to 5 s before casting
	/// again.
	/// </summary>
	private float avoidObstacleWhenAvoiding = 5f;
	private float avoidObstacleSleep = 1f;
	private float avoidObstacleSleepLeft;

	/// <summary>
	/// The sphere cast starts this many radii ahead of the ship along its forward axis; with radius
	/// 25 the origin is 55 units ahead.
	/// </summary>
	private float sphereCastOffset = 2.2f;
	/// <summary>
	/// AvoidObstacles recomputes this as 20 × radius, capped at 2500; it stays at 500 until the
	/// first check runs. MoveTowardsTarget also uses it as its distance scale for thrust and
	/// closing.
	/// </summary>
	private float obstacleCheckLength = 500f;
	/// <summary>
	/// Vector3.zero means no avoidance point. Each path in AvoidObstacles that ends avoidance
	/// resets it to zero.
	/// </summary>
	public Vector3 safePoint = Vector3.zero;
	public string avoidingObject = string.Empty;
	private float closerToMe = 500f;
	/// <summary>
	/// With a 5° step and a 120° sweep, CalculateSafePos tries up to 24 angles × 4 directions = 96
	/// sphere casts.
	/// </summary>
	private int degreeStep = 5;
	private int degreeSweep = 120;
	/// <summary>
	/// Result of the latest RayCastToTarget, refreshed on each avoidance check. When true, the
	/// forward obstacle cast is skipped, and MoveTowardsTarget may cut the engine when the ship is
	/// too close.
	/// </summary>
	public bool rayCastToTargetSave;
	public bool avoidingObstacle;

	/// <summary>
	/// SetFindByTag substitutes this list when it receives either spelling of the alias.
	/// </summary>
	public static string allTheGoodGuys = "LocalPlayer|EnemyPlayer|AllyPlayer|AIAlly|PVPPlayer|NOPVPPlayer|Team0Player|Team1Player|Team2Player|Team3Player|Team4Player";

	/// <summary>
	/// While focusOnTargetTimeLeft is above zero, RunAI keeps a visible current target instead of
	/// switching to an attacker. Update counts it down with this as the ceiling.
	/// </summary>
	protected float focusOnTargetTime = 30;
	protected float focusOnTargetTimeLeft;

	public bool useHoming;

	/// <summary>
	/// Filled lazily by the first GetNewBehavior call from this object's own tag and name.
	/// </summary>
	private string myRace = string.Empty;

	/// <summary>
	/// When not Default, this wins over state in IsWandering, IsWaypointBehavior, IsForwardBehavior
	/// and OkToAttackTarget, and in GetNewBehavior after the race rules.
	/// </summary>
	public State stateOverride = State.Default;
	public enum State {Default, Ignore, Creep, Attack, Wander, Waypoint, Forward};

	public virtual bool IsTurret() {

		return false;

	}

	/// <summary>
	/// Called by Update in place of the whole AI when IControlThis returns false; this base version
	/// does nothing.
	/// </summary>
	public virtual void NonControllerAI() {

		return;

	}

	/// <summary>
	/// Collects this ship's components and device arrays through dalvevikInterface. PreInitialize
	/// is called before any of the Get* arrays are read. Start, Update, FixedUpdate and
	/// IControlThis call this lazily while initialized is false.
	/// </summary>
	public virtual void Initialize() {

		sc = ShipConsole.GetSceneShipConsole();

		stats = GetComponent<dalvevikStats>();
		targetInterface = GetComponent<dalvevikInterface>();

		dalvevikNetProp = dalvevikNetworkProperties.GetSceneNetworkProperties();

		targetInterface.PreInitialize();

		weapons = targetInterface.GetWeapons();
		shields = targetInterface.GetShields();
		engines = targetInterface.GetEngines();
		tractors = targetInterface.GetTractors();
		hacks = targetInterface.GetHacks();
		cloaks = targetInterface.GetCloaks();
		scanners = targetInterface.GetScanners();
		shieldTransfers = targetInterface.GetShieldTransfers();
		dropAThings = targetInterface.GetDropAThings();

		// Radius reads the shields field, so this has to follow the shield assignment above.
		myRadius = Radius();

		datSleepLeft = Random.Range(10f, datSleep);

		initialized = true;

	}

	public string GetFindByTag() {

		return findByTag;

	}

	public void SetFindByTag(string s) {

		// Only these two exact spellings are expanded; any other string is stored unchanged as the
		// tag list.
		if(s == "AllTheGoodGuys" || s == "allTheGoodGuys") {
			s = allTheGoodGuys;
		}

		findByTag = s;

	}

	public void SetFindByTargetName(string s) {

		findByTargetName = s;

	}

	public void SetIgnorePrefix(string s) {

		ignorePrefix = s;

	}

	public string GetIgnorePrefix() {

		return ignorePrefix;

	}

	/// <summary>
	/// Sends the current target ID, then the dontAttack and useAIControllerTargeting flags as "0"
	/// or "1" joined by a pipe. For example, dontAttack false with targeting on gives "0|1".
	/// </summary>
	public void StatsUpdate() {

		targetInterface.SendData("i", "o", targetObjectID);
		int dontInt = 0;
		if(dontAttack) dontInt = 1;
		int contInt = 0;
		if(useAIControllerTargeting) contInt = 1;

		targetInterface.SendData("i", "a", dontInt + "|" + contInt);

	}

	/// <summary>
	/// Returns true when not connected, when this client is master, or when the interface sets
	/// forceNoConnect. Only a connected non-master without forceNoConnect gets false.
	/// </summary>
	public bool IControlThis() {

		if(!initialized) Initialize();

		if(!dalvevikNetworkController.IsConnected()) {
			return true;
		}

		if(dalvevikNetworkController.IsMaster()) {
			return true;
		}

		if(targetInterface.forceNoConnect) {
			return true;
		}

		return false;

	}

	void Start () {
	
		if(!initialized) Initialize();

	}

	void Update () {

		if(!initialized) Initialize();

		if(!IControlThis()) {
			NonControllerAI();
			return;
		}

		// All countdowns fall by deltaTime and clamp to [0, max], so each reaches exactly 0 and
		// stays there. Values set above their max are cut on this frame.
		focusOnTargetTimeLeft = Mathf.Clamp(focusOnTargetTimeLeft - Time.deltaTime, 0, focusOnTargetTime);

		timeLeftForSleep = Mathf.Clamp(timeLeftForSleep - Time.deltaTime, 0, timeLeftForSleepMax);
		timeForDetectLeft = Mathf.Clamp(timeForDetectLeft - Time.deltaTime, 0, timeForDetect);
		timeLeftForPrimaryWeaponSleep = Mathf.Clamp(timeLeftForPrimaryWeaponSleep - Time.deltaTime, 0, timeLeftForPrimaryWeaponSleepMax);
		timeLeftForSecondaryWeaponSleep = Mathf.Clamp(timeLeftForSecondaryWeaponSleep - Time.deltaTime, 0, timeLeftForSecondaryWeaponSleepMax);
		timeLeftForTirtiaryWeaponSleep = Mathf.Clamp(timeLeftForTirtiaryWeaponSleep - Time.deltaTime, 0, timeLeftForTirtiaryWeaponSleepMax);
		timeLeftForScannerSleep = Mathf.Clamp(timeLeftForScannerSleep - Time.deltaTime, 0, timeLeftForScannerSleepMax);

		datSleepLeft = Mathf.Clamp(datSleepLeft - Time.deltaTime, 0, datSleep);
		aiUpdateLeft = Mathf.Clamp(aiUpdateLeft - Time.deltaTime, 0, aiUpdate);

		wanderTimeLeft = Mathf.Clamp(wanderTimeLeft - Time.deltaTime, 0, wanderTime);

		stateSwitchTimeLeft = Mathf.Clamp(stateSwitchTimeLeft - Time.deltaTime, 0, stateSwitchTime);

		// Forward behavior skips obstacle checks entirely, so avoidingObstacle keeps whatever
		// value it last had.
		if(avoidObstacles && !IsForwardBehavior()) {
			AvoidObstacles();
		}

		// The exact comparison with 0 works because Mathf.Clamp returns the lower bound itself
		// once a timer runs out.
		if(aiUpdateLeft == 0 && timeLeftForSleep == 0) {
			aiUpdateLeft = aiUpdate;
			RunAI();
		}

	}

	public void Sleep(float seconds) {

		timeLeftForSleep = seconds;

	}

	public void PrimaryWeaponSleep(float seconds) {

		timeLeftForPrimaryWeaponSleep = seconds;

	}

	public void SecondaryWeaponSleep(float seconds) {

		timeLeftForSecondaryWeaponSleep = seconds;

	}

	public void TirtiaryWeaponSleep(float seconds) {

		timeLeftForTirtiaryWeaponSleep = seconds;

	}

	/// <summary>
	/// Refreshes the cached stats, ID and interface of targetObject. When targetObject is null only
	/// the ID is cleared; targetObjectStats and targetObjectInterface keep their previous values.
	/// </summary>
	public void UpdateFromTargetObject() {

		if(targetObject == null) {
			targetObjectID = string.Empty;
			return;
		}
		
		targetObjectStats = targetObject.GetComponent<dalvevikStats>();
		
		if(targetObjectStats == null) {
			targetObjectID = string.Empty;
			targetObjectInterface = null;
			return;
		}
		
		targetObjectID = targetObjectStats.ObjectID();
		targetObjectInterface = targetObject.GetComponent<dalvevikInterface>();

	}

	/// <summary>
	/// Requires a non-null targetObject. A target without a dalvevikInterface counts as not
	/// cloaked.
	/// </summary>
	private bool TargetIsCloaked() {

		dalvevikInterface cti = targetObject.GetComponent<dalvevikInterface>();

		if(cti == null) {
			return false;
		}

		return cti.IsCloaked();
		
	}

	/// <summary>
	/// Applies a newly set targetObject: clears the attacker memory, drops cloaked targets,
	/// broadcasts the ID, chooses a state, and gives the ID to every device. It does nothing when
	/// targetObject is null.
	/// </summary>
	public void UpdateTarget() {

		if(targetObject == null) {
			return;
		}

		// Clearing these means RunAI sees no attacker until a new hit is recorded, so it does not
		// immediately switch away from the target just chosen.
		stats.lastObjectIDThatAttackedMe = string.Empty;
		stats.lastObjectIDThatDamagedMe = string.Empty;

		UpdateFromTargetObject();

		if(TargetIsCloaked()) {
			// A cloaked target is dropped with zero thrust and a 3 s sleep, during which RunAI
			// does not run.
			SendEngineFactor(0f);
			targetObject = null;
			Sleep(3f);
			return;
		}

		targetInterface.SendData("i", "o", targetObjectID);

		if(targetObjectInterface != null) {
			// Sends a command string with this ship's ObjectID appended to the target's interface.
			targetObjectInterface.SendData("l|Tactical|y|" + stats.ObjectID());
		}

		State newState = GetNewBehavior(targetObject);
		if(stateOverride != State.Default) newState = stateOverride;

		SetNewState(newState);	

		stateSwitchTimeLeft = stateSwitchTime;

		// set target for all weapons
		if(!dontAttack && weapons != null) {
			for(int ii = 0; ii < weapons.Length; ii++) {
				// The device index is sent with each command, so every weapon slot is aimed. This
				// loop is skipped entirely when dontAttack is set.
				targetInterface.SendData("w", "t", ii, targetObjectID);
			}
		}

		// set target for all tractors
		if(tractors != null) {
			for(int ii = 0; ii < tractors.Length; ii++) {
				targetInterface.SendData("r", "t", ii, targetObjectID);
			}
		}

		// set target for all scanners
		if(scanners != null) {
			for(int ii = 0; ii < scanners.Length; ii++) {
				targetInterface.SendData("c", "t", ii, targetObjectID);
			}
		}

		// set target for all shield transfers
		if(shieldTransfers != null) {
			for(int ii = 0; ii < shieldTransfers.Length; ii++) {
				targetInterface.SendData("m", "t", ii, targetObjectID);
			}
		}

	}

	/// <summary>
	/// Stores the state and broadcasts it as its integer value. When targetInterface is null, only
	/// the local field changes.
	/// </summary>
	public void SetNewState(State newState) {

		state = newState;

		if(targetInterface != null) {
			targetInterface.SendData("i", "s", (int)newState);
		}

	}

	/// <summary>
	/// True when the override is Attack, or when there is no override and state is Attack; every
	/// other combination gives false.
	/// </summary>
	public bool OkToAttackTarget() {

		if(stateOverride == State.Attack) {
			return true;
		}

		if(stateOverride == State.Default && state == State.Attack) {
			return true;
		}

		if(stateOverride == State.Ignore) {
			return false;
		}

		return false;

	}

	/// <summary>
	/// Returns null, not an empty array, for an empty list. For "AIEnemy|SpaceStation" it
	/// concatenates both tag results in list order, and a tag listed twice adds its objects twice.
	/// </summary>
	public GameObject[] GameObjectsByTagList(string tagList) {

		List<GameObject> goList = new List<GameObject>();

		if(tagList == string.Empty) {
			return null;
		}

		string[] tList = tagList.Split('|');

		foreach(string s in tList) {
			// Unity throws here if a listed tag is not defined in the project.
			GameObject[] go = GameObject.FindGameObjectsWithTag(s);
			if(go == null) continue;
			if(go.Length == 0) continue;

			goList.AddRange(go);

		}

		return goList.ToArray();

	}

	/// <summary>
	/// Chooses targetObject but does not apply it; UpdateTarget must run afterwards to push the ID
	/// to devices and set the state.
	/// </summary>
	public void FindNewTarget() {

		// Resetting the focus window lets RunAI switch to an attacker straight away.
		focusOnTargetTimeLeft = 0f;

		if(targetInterface.createdByTeam != string.Empty) {
			targetPreference = TargetPreference.Closest;
		}

		if(findByTargetName != string.Empty) {
			if(sc != null) {

				List<GameObject> fol = sc.fullObjectList;

				foreach(GameObject go in fol) {
					if(go == null) continue;
					
					dalvevikStats aism = go.GetComponent<dalvevikStats>();
					
					if(aism == null) continue;
					if(aism.objectName.ToLower() == findByTargetName.ToLower()) {
						targetObject = go;
						return;
					}
				}
				
			}
			// When no object matches the name, targetObject keeps its previous value.
			return;
		}

		GameObject[] gol = GameObjectsByTagList(findByTag);

		if(gol == null) return;
		if(gol.Length < 1) return;

		if(targetPreference == TargetPreference.Random) {

			// Random picks any tagged object directly, without the IgnoreTarget and priority
			// checks that ClosestPriorityTarget applies. A null result from ClosestPriorityTarget
			// replaces the current target with null.
			int rand = Random.Range(0,gol.Length);
			targetObject = gol[rand];

		} else {

			targetObject = ClosestPriorityTarget(gol);

		}

	}

	/// <summary>
	/// Returns true for objects that must never be chosen as targets: self, fellow Aliens, fixed
	/// name patterns, the ignore prefix, the same group, the own team or its creator, the same
	/// faction, and anything the behavior table ignores. Objects without dalvevikStats are ignored.
	/// Objects without dalvevikInterface are accepted before the team checks run.
	/// </summary>
	private bool IgnoreTarget(GameObject go) {

		if(go == this.gameObject) {
			return true;
		}

		if(this.gameObject.name.StartsWith("Alien-") && go.name.StartsWith("Alien-")) {
			return true;
		}

		if(go.name.Contains("Seeker")) {
			return true;
		}

		if(go.name.Contains("Neutral-Solo")) {
			return true;
		}
		
		if(go.name.StartsWith("SpaceTurret")) {
			return true;
		}
		
		if(go.name.StartsWith("SpaceAnomoly")) {
			return true;
		}
		
		if(go.name.StartsWith("FriendlyAnomoly")) {
			return true;
		}
		
		if(ignorePrefix != string.Empty) {
			if(go.name.StartsWith(ignorePrefix)) {
				return true;
			}
		}

		// Instant or backup fleets, and ships given one of these ignore prefixes, never pick
		// AIAlly-tagged objects.
		if(targetInterface.instantFleet || targetInterface.isBackupFleet || ignorePrefix == "Ship-" || ignorePrefix == "Yellow-" || ignorePrefix == "Red-" || ignorePrefix == "Green-" || ignorePrefix == "Blue-") {

			if(go.tag == "AIAlly") {
				return true;
			}

		}


		dalvevikStats goStats = go.GetComponent<dalvevikStats>();
		if(goStats == null) return true;

		dalvevikInterface goi = go.GetComponent<dalvevikInterface>();

		if(goi == null) return false;

		if(targetInterface.group != string.Empty) {
			if(targetInterface.group == goi.group) {
				return true;
			}
		}

		// Skips objects that this ship created, matched by comparing the object's createdByTeam
		// with this ship's objectName.
		if(goi.createdByTeam != string.Empty) {
			if(goi.createdByTeam == stats.objectName) {
				return true;
			}
		}

		// Returning here means ships without a createdByTeam also skip the team, faction and
		// behavior checks below.
		if(targetInterface.createdByTeam == string.Empty) {
			return false;
		}

		bool localTeam = false;
		
		// localTeam is true when the team named by createdByTeam is found in the network
		// properties.
		dalvevikTeam goTeam = dalvevikTeam.FindTeam(dalvevikNetProp, targetInterface.createdByTeam);
		
		if(goTeam != null) {
			localTeam = true;
		}
		
		if(go.tag == "AIAlly" && localTeam) {
			return true;
		}

		if(goStats.objectName == targetInterface.createdByTeam) {
			return true;
		}

		if(targetInterface.createdByTeam != string.Empty) {
			if(goi.createdByTeam != string.Empty) {
				if(goi.createdByTeam == targetInterface.createdByTeam) {
					return true;
				}
			}
		}

		// A non-negative faction ignores same-faction objects. With a negative faction, only
		// "(DAT"-named ships apply the NoPVP pair rule and skip space stations.
		if(targetInterface.currentFaction >= 0) {

			if(goi.currentFaction == targetInterface.currentFaction) {
				return true;
			}

		} else {

			if(stats.objectName.StartsWith("(DAT")) {

				if(targetInterface.iAmNoPVP && goi.iAmNoPVP) {
					return true;
				}

				if(go.tag == "SpaceStation") {
					return true;
				}

			}

		}

		State behavior = GetNewBehavior(go);
		if(behavior == State.Ignore) {
			return true;
		}

		return false;

	}

	/// <summary>
	/// Picks the highest-priority target, then the nearest within that priority. Creep scores 1,
	/// Attack 10, and any Alien- target seen by a non-Alien ship 100. For example, a Creep ship at
	/// 300 and an Attack ship at 900 give the Attack ship, because 10 beats 1. It returns null when
	/// every entry is skipped.
	/// </summary>
	public GameObject ClosestPriorityTarget(GameObject[] list) {

		if(list == null) {
			return null;
		}
		
		Vector3 myPos = transform.position;
		GameObject go = null;
		float closestDistance = float.MaxValue;
		int priority = -1;

		for(int ii = 0; ii < list.Length; ii++) {
			GameObject tempGo = list[ii];

			if(tempGo == this.gameObject) {
				continue;
			}

			// States other than Creep and Attack keep -1. That equals the starting priority, so
			// such a candidate is still chosen when nothing better exists.
			int goPriority = -1;
			float distance = float.MaxValue;
			
			if(IgnoreTarget(list[ii])) {
				continue;
			}
				
			Vector3 forward = Vector3.zero;
			distance = dalvevikStats.GetDistanceFromStats(list[ii], myPos, out forward);
			
			State behavior = GetNewBehavior(tempGo);
		
			if(behavior == State.Ignore) {
				continue;
			}

			if(behavior == State.Creep) {
				goPriority = 1;
			} else if(behavior == State.Attack) {			
				goPriority = 10;
			}

			// This overrides the behavior score, so an Alien- ship rated Creep still scores 100.
			if(!gameObject.name.StartsWith("Alien-") && tempGo.name.StartsWith("Alien-")) {
				goPriority = 100;
			}

			// Lower priorities are skipped; an equal priority only wins when it is strictly
			// nearer.
			if(goPriority < priority) {
				continue;
			}

			if(goPriority > priority) {
				priority = goPriority;
				closestDistance = distance;
				go = tempGo;
			} else if(goPriority == priority && distance < closestDistance) {
				priority = goPriority;
				closestDistance = distance;
				go = tempGo;
			}

		}

		return go;

	}

	/// <summary>
	/// Returns the nearest entry that is not this object and passes IgnoreTarget, or null when none
	/// does. hiveOnly restricts candidates to Alien- names.
	/// </summary>
	public GameObject Closest(GameObject[] list, bool hiveOnly) {
		
		if(list == null) {
			return null;
		}
		
		int which = -1;
		float closestDistance = float.MaxValue;
		Vector3 myPos = transform.position;

		for(int ii = 0; ii < list.Length; ii++) {

			GameObject go = list[ii];

			if(go == this.gameObject) {
				continue;
			}

			if(hiveOnly && !go.name.StartsWith("Alien-")) {
				continue;
			}

			if(IgnoreTarget(list[ii])) {
				continue;
			}

			Vector3 forward = Vector3.zero;
			float myDistance = dalvevikStats.GetDistanceFromStats(list[ii], myPos, out forward);

			if(myDistance < closestDistance) {
				which = ii;
				closestDistance = myDistance;
			}
		}

		if(which < 0) {
			return null;
		}

		return list[which];
		
	}

	/// <summary>
	/// Decides whether FixedUpdate should steer toward something, and stores the answer in
	/// turnTowardsTarget. Wander and waypoint always steer, and having no target never does.
	/// </summary>
	public bool TurnTowardsTarget() {

		if(IsWandering()) {
			turnTowardsTarget = true;
			return turnTowardsTarget;
		}
		
		if(IsWaypointBehavior()) {
			turnTowardsTarget = true;
			return turnTowardsTarget;
		}
		
		GameObject go = targetObject;

		if(go == null) {
			turnTowardsTarget = false;
			return turnTowardsTarget;
		}

		bool cloaked = false;

		dalvevikInterface ci = go.GetComponent<dalvevikInterface>();
		if(ci != null) {
			cloaked = ci.IsCloaked();
		}

		if(cloaked) {
			turnTowardsTarget = false;
			// A cloaked target is dropped here without UpdateTarget, so targetObjectID and the
			// device targets keep the old value until the next update.
			targetObject = null;
			return turnTowardsTarget;
		}

		turnTowardsTarget = true;

		return turnTowardsTarget;

	}

	/// <summary>
	/// Sends an activation for each inactive shield by its componentName, then sets the latch so
	/// later calls return at once.
	/// </summary>
	public void ActivateShields() {

		if(activatedShields) return;

		for(int ii = 0; ii < shields.Length; ii++) {
			dalvevikShield shield = shields[ii];

			if(!shield.activated) {
				targetInterface.SendData("s", "a", shield.componentName, 1f);
			}
		}

		activatedShields = true;

	}

	/// <summary>
	/// Returns true only when the weapon is already Locked. An unjammed weapon that is Unlocked and
	/// can see its target starts locking but still returns false, so a lock shows up on a later
	/// call. Indexes past the end and jammed weapons give false.
	/// </summary>
	private bool LockWeapon(int which) {
		
		if(which >= weapons.Length) {
			return false;
		}
		
		if(weapons[which].jamTimeLeft > 0) {
			return false;
		}
		
		dalvevikWeapon.LockStatus weaponLockStaus = weapons[which].GetLockStatus();
		
		if(weaponLockStaus == dalvevikWeapon.LockStatus.Locked) {
			return true;
		}
		
		if(weaponLockStaus == dalvevikWeapon.LockStatus.Unlocked && weapons[which].CanSeeTarget()) {	
				weapons[which].StartLock();
		}
		
		return false;

	}

	public bool LockPrimary() {

		return LockWeapon(0);

	}

	public bool LockSecondary() {

		return LockWeapon(1);

	}

	public bool LockTertiary() {

		return LockWeapon(2);

	}

	/// <summary>
	/// Firing is allowed only when weapon 0 exists, its sleep timer has run out and the weapon
	/// itself reports CanFire.
	/// </summary>
	public bool CanFirePrimary() {

		if(weapons == null) {
			return false;
		}

		if(weapons.Length < 1) {
			return false;
		}

		if(timeLeftForPrimaryWeaponSleep > 0) {
			return false;
		}

		return weapons[0].CanFire();

	}

	public bool CanFireSecondary() {
		
		if(weapons == null) {
			return false;
		}
		
		if(weapons.Length < 2) {
			return false;
		}

		if(timeLeftForSecondaryWeaponSleep > 0) {
			return false;
		}

		return weapons[1].CanFire();
		
	}

	public bool HasSecondWeapon() {

		if(weapons == null) {
			return false;
		}
		
		if(weapons.Length < 2) {
			return false;
		}

		return true;

	}

	public bool HasThirdWeapon() {
		
		if(weapons == null) {
			return false;
		}
		
		if(weapons.Length < 3) {
			return false;
		}

		return true;
		
	}

	public bool CanFireTirtiary() {
		
		if(weapons == null) {
			return false;
		}
		
		if(weapons.Length < 3) {
			return false;
		}

		if(timeLeftForTirtiaryWeaponSleep > 0) {
			return false;
		}
		
		return weapons[2].CanFire();
		
	}

	/// <summary>
	/// Sends the fire command for weapon index 0 without checking CanFirePrimary; only dontAttack
	/// blocks it.
	/// </summary>
	public void FirePrimary() {

		if(dontAttack) {

			return;

		}

		targetInterface.SendData("w", "f", 0f);

	}

	public void FireSecondary() {

		if(dontAttack) {

			return;

		}

		targetInterface.SendData("w", "f", 1f);

	}

	public void FireTirtiary() {

		if(dontAttack) {
			
			return;
			
		}
		
		targetInterface.SendData("w", "f", 2f);

	}

	/// <summary>
	/// Finds the shortest usable weapon range and holds between 80% and 100% of it. The starting
	/// cap is 5000, or 1000 in Creep. For example, weapons at 1200 and 800 against a SpaceStation
	/// are halved to 600 and 400, giving MoveTowardsTarget(320, 400).
	/// </summary>
	public void MoveToLowestWeaponRange() {

		if(weapons == null) {
			return;
		}
		
		if(weapons.Length <= 0) {
			return;
		}

	 	float weaponRange = 5000f;

		if(state == State.Creep) {
			weaponRange = 1000f;
		}

		for(int ii = 0; ii < weapons.Length; ii++) {
			float newWeaponRange = weapons[ii].range;
			if(targetObject != null) {
				if(targetObject.tag == "SpaceStation") {
					newWeaponRange *= 0.5f;
				}
			}
			if(newWeaponRange < weaponRange) {
				weaponRange = newWeaponRange;
			}
		}

		MoveTowardsTarget(weaponRange *.8f, weaponRange);

	}

	/// <summary>
	/// Compares f with the first engine's current thrust factor and only sends when they differ.
	/// Without engines nothing is sent.
	/// </summary>
	public void SendEngineFactor(float f) {

		if(engines == null) {
			return;
		}
		
		if(engines.Length <= 0) {
			return;
		}

		float targetF = engines[0].GetThrustFactor();

		if(targetF == f) {
			return;
		}

		targetInterface.SendData("e", "f", f);

	}

	/// <summary>
	/// The override wins: Wander is reported when the override is Wander, or when there is no
	/// override and state is Wander.
	/// </summary>
	public bool IsWandering() {

		if(state == State.Wander && stateOverride == State.Default) {
			return true;
		}

		if(stateOverride == State.Wander) {
			return true;
		}

		return false;

	}

	public bool IsWaypointBehavior() {

		if(state == State.Waypoint && stateOverride == State.Default) {
			return true;
		}

		if(stateOverride == State.Waypoint) {
			return true;
		}

		return false;

	}

	public bool IsForwardBehavior() {
		
		if(state == State.Forward && stateOverride == State.Default) {
			return true;
		}
		
		if(stateOverride == State.Forward) {
			return true;
		}
		
		return false;
		
	}

	/// <summary>
	/// Sets engine thrust from the distance to the waypoint, the wander target or
	/// targetObjectStats. Beyond maxDistance it uses full thrust, or 0.6 while wandering. Inside
	/// the band, thrust scales with distance. Below minDistance it runs the too-close handling.
	/// </summary>
	public void MoveTowardsTarget(float minDistance, float maxDistance) {

		bool wandering = IsWandering();
		bool waypointing = IsWaypointBehavior();

		// Without target stats and outside wander or waypoint behavior, thrust is left untouched.
		if(targetObjectStats == null && !wandering && !waypointing ) {

			return;
		}

		float distance = 0;

		Vector3 forward = Vector3.zero;

		// While avoiding, FixedUpdate steers and this only holds half thrust.
		if(avoidingObstacle) {
			distance = Vector3.Distance(this.targetInterface.transform.position, safePoint);
			SendEngineFactor(0.5f);
			closingOnMovingTarget = false;
			return;
		}

		if(waypointing) {
			distance = Vector3.Distance(this.targetInterface.transform.position, stats.GetWaypoint());
		} else if(wandering) {
			distance = Vector3.Distance(this.targetInterface.transform.position, wanderTarget);
		} else {
			distance = targetObjectStats.GetDistance(this.targetInterface.transform.position, out forward);
		}

		if(distance > maxDistance) {
			float targetVelocity = 1f;
			if(wandering) { targetVelocity = 0.6f; }
			SendEngineFactor(targetVelocity);
			closingOnMovingTarget = false;
			return;
		}

		// Thrust is distance / obstacleCheckLength clamped to [0.5, 1]; 350 / 500 gives 0.7. A
		// distance exactly equal to maxDistance matches neither test and falls to the too-close
		// handling below.
		if(distance >= minDistance && distance < maxDistance) {			
			float velo = Mathf.Clamp(distance/obstacleCheckLength,0.5f,1f);
			if(wandering) velo = 0f;

			if(waypointing) {
				velo = 0f;
				// When stats.NextWaypoint() returns false and CanRunWaypointAction allows it, the
				// waypoint action command is sent remotely.
				if(!stats.NextWaypoint()) {
					if(stats.CanRunWaypointAction()) {
						targetInterface.RemoteSendData("a|w|a");
					}
				}
			}

			SendEngineFactor(velo);
			closingOnMovingTarget = false;
			return;
		}
		
		// tooClose

		if(closingOnMovingTarget) {

			// With obstacleCheckLength 500, half thrust is kept while the target is farther than
			// 200.
			if(distance > obstacleCheckLength * 0.4f) {

				SendEngineFactor(0.5f);

			} else {

				closingOnMovingTarget = false;

			}

		} else {

			// Waypoint behavior does nothing here, so the thrust already set stays in place.
			if(IsWaypointBehavior()) {

			} else if(IsWandering()) {
				
				closingOnMovingTarget = false;

				// The engine is cut only when the last ray check was true and the first engine is
				// on.
				if(rayCastToTargetSave && engines[0].engineState == dalvevikEngine.EngineState.On) {

					SendEngineFactor(0f);
					
				}

			} else if(distance > obstacleCheckLength * 0.8f && targetObject.tag == "AIAlly") {
				
				closingOnMovingTarget = true;
				
			} else {
				
				closingOnMovingTarget = false;
				
				if(rayCastToTargetSave && engines[0].engineState == dalvevikEngine.EngineState.On) {
					
					SendEngineFactor(0f);
					
				}

			}

		}

	}

	/// <summary>
	/// Returns the target's speed, or 0 when there is no target or it has no rigidbody.
	/// </summary>
	public float GetTargetVelocity() {

		GameObject go = targetObject;

		if(go == null) {
			return 0f;
		}

		if(go.rigidbody == null) {
			return 0f;
		}

		return go.rigidbody.velocity.magnitude;

	}

	public bool RayCastToTarget() {

		RaycastHit hit;

		// Delegates to dalvevikGlobalVariables.RayCastToTargetAdvanced and discards the hit
		// information.
		bool v = dalvevikGlobalVariables.RayCastToTargetAdvanced(this.transform, stats, targetObject, targetObjectStats, null, false, out hit);
		return v;
		
	}

	private Vector3 PositionForSphereCast(float radius) {

		// Local point 1.7 radii straight ahead of this transform.
		return transform.TransformPoint(0,0,radius * 1.7f);

	}

	/// <summary>
	/// Casts a sphere of the ship's radius forward to find obstacles and records a safe point to
	/// steer to. Each check is throttled by avoidObstacleSleepLeft and skipped while
	/// rayCastToTargetSave is true.
	/// </summary>
	private void AvoidObstacles() {

		myRadius = Radius();

		float radius = myRadius;
		if(radius <= 1f) radius = MINRADIUS;

		// For example, radius 25 gives 500 and radius 200 gives 4000, capped to 2500. The next
		// check only triggers for radii above 2500; radius 3000 gives 4000.
		obstacleCheckLength = radius * 20f;
		if(obstacleCheckLength > 2500f) obstacleCheckLength = 2500f;
		if(obstacleCheckLength < radius) obstacleCheckLength = radius + 1000f;

		if(avoidingObstacle) {
			// The 5 s ceiling applies only while avoiding. Otherwise a leftover 5 is clamped to 1,
			// so the next check comes sooner.
			avoidObstacleSleepLeft = Mathf.Clamp(avoidObstacleSleepLeft - Time.deltaTime, 0, avoidObstacleWhenAvoiding);
		} else {
			avoidObstacleSleepLeft = Mathf.Clamp(avoidObstacleSleepLeft - Time.deltaTime, 0, avoidObstacleSleep);
		}
		if(avoidObstacleSleepLeft > 0) return;

		rayCastToTargetSave = RayCastToTarget();

		avoidObstacleSleepLeft = avoidObstacleSleep;

		RaycastHit hit;	

		Vector3 avoidCheckFront = targetInterface.transform.TransformPoint(0,0, radius * sphereCastOffset);
		Vector3 avoidDirToCheck = targetInterface.transform.forward;

		if(!rayCastToTargetSave && Physics.SphereCast(avoidCheckFront, radius, avoidDirToCheck, out hit, ObstacleCheckFudge(obstacleCheckLength))) {

			GameObject whatHitObject = hit.collider.gameObject;
			string whatHitObjectTag = hit.collider.tag;

			if(whatHitObject == targetInterface.gameObject) {
				Debug.Log(stats.objectName + " is going to hitmyself :(");
				safePoint = Vector3.zero;
				avoidingObstacle = false;
				avoidingObject = string.Empty;
				return;
			}
			
			// Hits on child colliders are attributed to the rigidbody's object, so the target and
			// tag checks see the whole ship.
			if(hit.collider.attachedRigidbody != null) {
				whatHitObject = hit.collider.attachedRigidbody.gameObject;
				whatHitObjectTag = hit.collider.attachedRigidbody.tag;
			}

			// we collided with our target, no need to avoid
			if(whatHitObject == targetObject) {
				safePoint = Vector3.zero;
				avoidingObject = string.Empty;
				avoidingObstacle = false;
				return;
			}

			// AvoidType.All accepts any hit; AsteroidsAndStations ends avoidance for every other
			// tag.
			if(avoidType == AvoidType.All) {

			} else if(avoidType == AvoidType.AsteroidsAndStations) {

				if(whatHitObject.tag != "Asteroid" && whatHitObject.tag != "SpaceStation") {
					safePoint = Vector3.zero;
					avoidingObject = string.Empty;
					avoidingObstacle = false;
					return;
				}

			}

			avoidingObject = whatHitObject.name + " (" + whatHitObjectTag + ")";
			avoidingObstacle = true;
			safePoint = CalculateSafePos();
			avoidObstacleSleepLeft = avoidObstacleWhenAvoiding;

		} else {
			safePoint = Vector3.zero;
			avoidingObstacle = false;
			avoidingObject = string.Empty;
		}

	}

	private float ObstacleCheckFudge(float length) {

		// Extends the check length by twice the current speed; 500 at 40 units/s gives 580. It
		// reads this.rigidbody, so the object needs one.
		return length + this.rigidbody.velocity.magnitude * 2.0f;

	}

	/// <summary>
	/// Sweeps outward from 5° to 120° in 5° steps, trying yaw right, yaw left, pitch up and pitch
	/// down of a point at the full check length. It returns the first point whose sphere cast hits
	/// nothing. If every cast hits, the last point tried is returned, pitched -120°.
	/// </summary>
	private Vector3 CalculateSafePos() {

		// These locals are floats that shadow the int fields, so the angle loop steps in floats.
		float degreeStep = this.degreeStep;
		float degreeSweep = this.degreeSweep;

		Quaternion[] q = new Quaternion[4];

		Vector3 bestVector = new Vector3(0,0, ObstacleCheckFudge(obstacleCheckLength));
		Vector3 safePoint = bestVector;

		for(float angle = degreeStep; angle <= degreeSweep; angle += degreeStep) {
			
			float s = angle;
			q[0] = Quaternion.Euler(0f,s,0f);
			q[1] = Quaternion.Euler(0f,-s,0f);
			q[2] = Quaternion.Euler(s,0f,0f);
			q[3] = Quaternion.Euler(-s,0f,0f);

			for(int jj = 0; jj < 4; jj++) {

				Vector3 rotatedV = q[jj] * bestVector;

				safePoint = targetInterface.transform.TransformPoint(rotatedV);

				Vector3 dir = safePoint - targetInterface.transform.position;
				Vector3 normdir = dir.normalized;

				if(debugRays) {
					Debug.DrawRay(targetInterface.transform.position, normdir * ObstacleCheckFudge(obstacleCheckLength), Color.red, 60f);
				}

				RaycastHit hit2;
				Vector3 avoidCheckFront = targetInterface.transform.TransformPoint(0,0, myRadius * sphereCastOffset);
				if(!Physics.SphereCast(avoidCheckFront, myRadius, normdir, out hit2, ObstacleCheckFudge(obstacleCheckLength))) {
					return safePoint;
				}
			}

		}

		return safePoint;

	}

	/// <summary>
	/// Editor drawing: yellow marks the ship's radius, cyan the wander target or waypoint, red the
	/// start and end of the obstacle cast, and green the current safe point.
	/// </summary>
	void OnDrawGizmos() {
		
		if (!this.enabled)
			return;
		
		if (targetInterface == null)
			return;
		
		if (stats == null)
			return;
		
		float radius = myRadius;
		if(radius <= 1f) {
			radius = MINRADIUS;
		}

		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(targetInterface.transform.position, radius);

		if(IsWandering() && wanderTarget != Vector3.zero) {
			Gizmos.color = Color.cyan;
			Gizmos.DrawWireSphere(wanderTarget, radius);
		}

		if(IsWaypointBehavior()) {
			Gizmos.color = Color.cyan;
			Gizmos.DrawWireSphere(stats.GetWaypoint(), radius);
		}

		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(targetInterface.transform.TransformPoint(0,0, radius * sphereCastOffset), radius);
		Gizmos.DrawWireSphere(targetInterface.transform.TransformPoint(0,0, ObstacleCheckFudge(obstacleCheckLength)), radius);
		
		if(safePoint != Vector3.zero) {
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(safePoint, radius);
		}

	}

	/// <summary>
	/// Uses the largest axis of the first shield's local scale: half of it times 1.3. For a scale
	/// of (40, 30, 40) that gives 26. Results below 1 become 25. With no shields it returns 1
	/// without caching, so callers substitute MINRADIUS.
	/// </summary>
	private float Radius() {

		if(myRadius > 1) return myRadius;

		if(shields == null) {
			return 1f;
		}

		if(shields.Length <= 0) {
			return 1f;
		}

		float f = Mathf.Max(shields[0].transform.localScale.x, shields[0].transform.localScale.y, shields[0].transform.localScale.z);

		myRadius = f/2*1.3f;

		if(myRadius < 1) {
			myRadius = MINRADIUS;
		}

		return myRadius;

	}

	void FixedUpdate () {

		if(!initialized) Initialize();

		// Avoidance takes over every fixed step: turn toward the safe point at safeVelocity and
		// skip all other steering.
		if(avoidingObstacle) {
			
			if(engines != null) {
				if(engines.Length > 0) {
					engines[0].TurnTowards(safePoint,turnTowardsSpeed);
					SendEngineFactor(safeVelocity);
				}
			}
			
			return;
			
		}

		// Several TurnTowards calls can run in one step, and the target position is applied last.
		if(IsWandering() && turnTowardsTarget) {
			engines[0].TurnTowards(wanderTarget,turnTowardsSpeed);
		}

		if(IsWaypointBehavior()) {
			engines[0].TurnTowards(stats.GetWaypoint(),turnTowardsSpeed);
		}

		GameObject go = targetObject;
		
		if(turnTowardsTarget && go != null) {
			
			Vector3 position = go.transform.position;
			engines[0].TurnTowards(position,turnTowardsSpeed);

		}

		if(useHoming) {
			Homing();
		}

	}

	/// <summary>
	/// Each tick, decides whether to switch to the last attacker or damager, then rotates shield
	/// frequencies. A candidate is dropped for Alien-on-Alien pairs, shared teams or fleets, or the
	/// ship's own creator. A drop starts the focus window instead.
	/// </summary>
	public virtual void RunAI() {

		// Without a target, the focus window and the ID are cleared, so any attacker can be taken
		// immediately.
		if(targetObject == null) {
			focusOnTargetTimeLeft = 0f;
			targetObjectID = string.Empty;
		}

		GameObject newGo = null;
		bool doNotAttack = false;
		bool blockWayPoints = false;

		if(stateOverride == State.Forward || stateOverride == State.Waypoint) {
			blockWayPoints = true;
		}

		if(!dontAttack && changeTargetIfAttacked && !blockWayPoints) {

			if(stats.lastObjectIDThatAttackedMe != string.Empty || stats.lastObjectIDThatDamagedMe != string.Empty) {

				// The damager is used only when no attacker ID is recorded. This path does not
				// check focusOnTargetTimeLeft here; the check further down covers it.
				if(stats.lastObjectIDThatAttackedMe == string.Empty && stats.lastObjectIDThatDamagedMe != string.Empty) {

					if(stats.lastObjectIDThatDamagedMe != targetObjectID) {
						
						GameObject go = dalvevikInterface.FindByObjectID(stats.lastObjectIDThatDamagedMe);
						newGo = go;
						
						if(go != null) {

							if(gameObject.name.StartsWith("Alien-") && go.name.StartsWith("Alien-")) {
								doNotAttack = true;								
							}

							dalvevikInterface goInterface = go.GetComponent<dalvevikInterface>();
							
							if(goInterface != null) {
								
								if(goInterface.createdByTeam != string.Empty && goInterface.createdByTeam == targetInterface.createdByTeam) {
									doNotAttack = true;
								}
								
								if(targetInterface.createdByTeam != string.Empty) {
									
									if(goInterface.createdByTeam == targetInterface.createdByTeam) {
										doNotAttack = true;
									}
									
									if(goInterface.GetObjectName() == targetInterface.createdByTeam) {
										doNotAttack = true;
									}

								}
								
								if(goInterface.isSpawn && targetInterface.isSpawn) {
									
									if(ignorePrefix != string.Empty && go.name.StartsWith(ignorePrefix)) {
										doNotAttack = true;
									}
									
								}
								
							}
							
						}

					}

				} else if(stats.lastObjectIDThatAttackedMe != string.Empty) {

					GameObject go = dalvevikInterface.FindByObjectID(stats.lastObjectIDThatAttackedMe);

					// The attacker is taken only when it differs from the current target, the
					// focus window has expired and its object exists.
					if(stats.lastObjectIDThatAttackedMe != targetObjectID && focusOnTargetTimeLeft <= 0f && go != null) {						
						newGo = go;
						dalvevikInterface goInterface = go.GetComponent<dalvevikInterface>();

						if(gameObject.name.StartsWith("Alien-") && go.name.StartsWith("Alien-")) {
							doNotAttack = true;
						}

						if(goInterface != null) {

							if(goInterface.createdByTeam != string.Empty && goInterface.createdByTeam == targetInterface.createdByTeam) {
								doNotAttack = true;
							}

							if(targetInterface.instantFleet && goInterface.instantFleet) {
								doNotAttack = true;
							}

							if(targetInterface.isBackupFleet && goInterface.isBackupFleet) {

								if(targetInterface.isBackupFor != string.Empty && targetInterface.isBackupFor == goInterface.isBackupFor) {
									doNotAttack = true;
								}

							}

						}
						
					}

				}

				if(doNotAttack) {

					// An excluded candidate starts a full 30 s focus window, which blocks attacker
					// switches for that long.
					focusOnTargetTimeLeft = focusOnTargetTime;

				} else {

					if(newGo != null && !doNotAttack) {

						if(targetObject != null) {

							bool targetCloaked = TargetIsCloaked();

							// A visible current target is kept while the focus window is still
							// running.
							if(!targetCloaked && focusOnTargetTimeLeft > 0f) {

								return;

							}

							focusOnTargetTimeLeft = focusOnTargetTime;
							
						}

						SendEngineFactor(0f);

						if(targetObject != newGo) {
							targetObject = newGo;
							UpdateTarget();
						}

						// InstaFleetSetState only runs when the ship was not already attacking.
						if(!IsAttacking()) {

							SetNewState(State.Attack);
								
							if(stateOverride != State.Default) {
								SetStateOverride(State.Default);
							}
							
							InstaFleetSetState(State.Attack);

						}

						// Repeated because SetStateOverride(Default) above also sets state to
						// Default; this restores Attack.
						SetNewState(State.Attack);
						
						if(stateOverride != State.Default) {
							SetStateOverride(State.Default);
						}

					}

				}
			}
		}


		if(rotateShieldIfFound) {
			// rotate shield frequency if looking for target
			foreach(dalvevikShield s in this.shields) {
				if(s.foundShieldFreq && s.nextShieldFrequency < 0) {
					// Random.Range with ints excludes the upper bound, so frequencies 0 to
					// shieldFrequencies - 1 can be chosen.
					s.SetNextFrequency(Random.Range(0,dalvevikShield.shieldFrequencies));
				}
			}
		}


	}
	
	/// <summary>
	/// Same result as OkToAttackTarget: an Attack override, or Attack state with no override.
	/// </summary>
	private bool IsAttacking() {

		if(stateOverride == State.Attack) {
			return true;
		}

		if(state == State.Attack && stateOverride == State.Default) {
			return true;
		}

		return false;

	}

	/// <summary>
	/// Matching ignores case, and unknown strings map to Default. A null argument throws at
	/// ToLower.
	/// </summary>
	public static State StateFromString(string behavior) {

		string lower = behavior.ToLower();

		if(lower == "attack") {
			return State.Attack;
		}

		if(lower == "ignore") {
			return State.Ignore;
		}

		if(lower == "creep") {
			return State.Creep;
		}

		if(lower == "wander") {
			return State.Wander;
		}

		if(lower == "default") {
			return State.Default;
		}

		if(lower == "waypoint") {
			return State.Waypoint;
		}

		if(lower == "forward") {
			return State.Forward;
		}

		return State.Default;

	}

	/// <summary>
	/// Runs only on the master and only for instant fleets. It sets the given state on every other
	/// AIEnemy-tagged instant-fleet ship of the same race and clears its override. Ships are told
	/// apart by objectName.
	/// </summary>
	private void InstaFleetSetState(State newState) {

		if(!targetInterface.instantFleet) {
			return;
		}

		if(!dalvevikNetworkController.IsMaster()) {
			return;
		}

		GameObject[] toc = GameObject.FindGameObjectsWithTag("AIEnemy");
		
		string race = GetRace(gameObject);

		foreach(GameObject go in toc) {
			
			if(go == null) continue;
			
			dalvevikInterface aii = go.GetComponent<dalvevikInterface>();
			
			if(aii == null) continue;

			if(!aii.instantFleet) {
				continue;
			}
			
			if(aii.GetObjectName() == stats.objectName) {
				continue;
			}

			string goRace = GetRace(go);
			
			if(goRace != race) {
				continue;
			}
			
			dalvevikAI goAI = go.GetComponent<dalvevikAI>();
			
			if(goAI == null) {
				continue;
			}

			Debug.Log(stats.objectName + " telling " + aii.GetObjectName() + " to " + newState.ToString());
			
			goAI.SetNewState(newState);
				
			if(goAI.stateOverride != State.Default) {
				goAI.SetStateOverride(State.Default);
			}

		}
		
	}

	/// <summary>
	/// Steers the rigidbody straight at the target and applies full thrust each fixed step. Without
	/// a target thrust is set to 0, and an engine reporting no thrust force stops the routine
	/// first.
	/// </summary>
	private void Homing() {

		dalvevikEngine engine = null;

		if(engines != null && engines.Length > 0) {
			engine = engines[0];

			if(engine.CalculatedThrustForce() <= 0) {
				return;
			}
		}

		if(targetObject == null) {

			if(engine != null) {
				engine.SetThrustFactor(0f);
			}
			
			return;
		}

		Vector3 targetPos =	targetObject.transform.position;
			
		HomingTurnTowards(targetPos);
		
		if(rigidbody == null) return;
		// Velocity carried from earlier steps is cleared before full thrust is reapplied.
		rigidbody.velocity = Vector3.zero;

		if(engine != null) {
			engine.SetThrustFactor(1f);
		}
	
	}
	
	private void HomingTurnTowards(Vector3 targetPosition) {
		
		Vector3 heading = targetPosition - transform.position;
		
		Quaternion headingQ = Quaternion.LookRotation(heading);
		
		// At a 0.02 s fixed step the factor is 2, which Slerp clamps to 1, so the rotation snaps
		// fully onto the heading.
		rigidbody.rotation = Quaternion.Slerp(rigidbody.rotation, headingQ, Time.fixedDeltaTime * 100f);
		
	}

	/// <summary>
	/// Stores the override, broadcasts it, and also sets state to the same value. Passing Default
	/// therefore sets state to Default too, and Ignore also stops the engines.
	/// </summary>
	public void SetStateOverride(State newState) {

		stateOverride = newState;

		if(targetInterface == null) {
			targetInterface = GetComponent<dalvevikInterface>();
		}

		targetInterface.SendData("i", "x", (int)newState);

		SetNewState(newState);

		if(newState == State.Ignore) {
			SendEngineFactor(0f);
		}

	}

	/// <summary>
	/// Decides how this ship treats another from their races. In basic mode it attacks everything
	/// except Alien-to-Alien. Otherwise the same race is ignored, Aliens on either side mean
	/// Attack, and Ally or Neutral targets are ignored unless they are the named target. After that
	/// the override applies, then the openspace table; anything else is Ignore.
	/// </summary>
	private State GetNewBehavior(GameObject targetObject) {
		
		if(myRace == string.Empty) {
			myRace = GetRace(gameObject);
		}

		if(targetObject == null) {
			return State.Ignore;
		}

		string targetRace = GetRace(targetObject);
		
		dalvevikGameType gameType = targetInterface.currentGameType;

		bool basic = false;

		if(gameType == null) {
			basic = true;
		} else if(gameType.raceBehavior == string.Empty || gameType.raceBehavior == "basic") {
			basic = true;
		}
	
		if(basic) {
			
			if(myRace == "Alien" && targetRace == "Alien") {
				
				return State.Ignore;
				
			}
			
			if(targetRace == "Alien") {
				
				return State.Attack;
				
			}
			
			return State.Attack;			
			
		}

		// For example, a Red ship against another Red- ship is ignored before any override or
		// table is consulted.
		if(myRace == targetRace) {

			return State.Ignore;

		}

		if(myRace == "Alien") {

			return State.Attack;

		}

		if(targetRace == "Alien") {

			return State.Attack;

		}

		if(targetObject.tag == "SpaceStation" && findByTag == "SpaceStation") {
			
			return State.Attack;
			
		}

		if(targetRace == "Ally" || targetRace == "Neutral") {

			if(findByTargetName != string.Empty) {
				
				dalvevikStats goStats = targetObject.GetComponent<dalvevikStats>();
				
				if(goStats != null && goStats.objectName.ToLower() == findByTargetName.ToLower()) {
						return State.Attack;
				}

			}

			return State.Ignore;

		}

		if(stateOverride != State.Default) {
			return stateOverride;
		}
		
		// gameType is non-null here, because a null gameType takes the basic path and returns
		// above. In this table, Red against Yellow gives Attack and Red against Blue gives Ignore.
		if(gameType.raceBehavior ==  "openspace") {
			
			if(myRace == "White") {
				if(targetRace == "Blue") {
					return State.Creep;
				} else if(targetRace == "Green") {
					return State.Creep;
				} else {
					return State.Ignore;
				}
			} else if(myRace == "Red") {
				if(targetRace == "Yellow") {
					return State.Attack;
				} else if(targetRace == "Green") {
					return State.Creep;
				} else {
					return State.Ignore;
				}
			} else if(myRace == "Blue") {
				if(targetRace == "White") {
					return State.Creep;
				} else if(targetRace == "Yellow") {
					return State.Creep;
				} else if(targetRace == "Green") {
					return State.Attack;
				} else {
					return State.Ignore;
				}
			} else if(myRace == "Yellow") {
				if(targetRace == "Red") {
					return State.Attack;
				} else if(targetRace == "Blue") {
					return State.Creep;
				} else {
					return State.Ignore;
				}
			} else if(myRace == "Green") {
				if(targetRace == "White") {
					return State.Creep;
				} else if(targetRace == "Red") {
					return State.Creep;
				} else if(targetRace == "Blue") {
					return State.Attack;
				} else {
					return State.Ignore;
				}
			}

		}

		return  State.Ignore;
	
	}

	public static string GetRace(GameObject go) {

		// The AIAlly tag wins over the name, so such an object is always "Ally".
		if(go.tag == "AIAlly") {
			return "Ally";
		}

		return GetRace(go.name);

	}

	/// <summary>
	/// Maps name prefixes to races; any name matching none of them counts as "Alien". For example,
	/// "Human-3" gives "White" and "Derelict" gives "Alien".
	/// </summary>
	public static string GetRace(string objName) {

		if(objName.StartsWith("Ship-") || objName.StartsWith("Human-") || objName.StartsWith("White-")) {
			return "White";
		}

		if(objName.StartsWith("Yellow-")) {
			return "Yellow";
		}
		
		if(objName.StartsWith("Red-")) {
			return "Red";
		}

		if(objName.StartsWith("Green-")) {
			return "Green";
		}
		
		if(objName.StartsWith("Blue-")) {
			return "Blue";
		}

		if(objName.StartsWith("Alien-")) {
			return "Alien";
		}

		if(objName.StartsWith("TransportShip")) {
			return "Neutral";
		}
		
		if(objName.StartsWith("Outpost")) {
			return "Neutral";
		}
		
		if(objName.StartsWith("SpaceStation")) {
			return "Neutral";
		}

		return "Alien";

	}

}
