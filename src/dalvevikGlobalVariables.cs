using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityExtender;
using MiniJSON;

public class dalvevikGlobalVariables : MonoBehaviour
{
	// these numbers are used to check the layers for passing to all the raycasts
	public static int guidanceColliderLayerMask = 65536;
	
	// this layers mask is to avoid shooting through an obstacle while there is something close to avoid
	public static int layersForObstacleAvoid = ~(4 + 512 + 1024);
	
	// this for checking if shooting down a tube
	public static int layersForRayCasting = ~(4 + 512 + 1024 + 65536);
	
	// this for the main camera
	public static int layersForMainCamera = ~(512 + 1024 + 16777216);
	
	public System.Collections.Generic.Dictionary<string, string> dictionary;
	
	public dalvevikGameType[] gameTypes;
	
	public bool showDebug = false;
	
	private dalvevikAudioController dalvevikAudio;
	
	public AudioClip buttonPress;
	public AudioClip buttonSelect;
	public AudioClip chirp;
	
	public GameObject spaceDust;
	
	private bool initialized = false;
	
	public bool nameUnlock = false;
	
	public bool isPurchasedInEditor = false;
	
	public bool defaultToFree = false;
	
	private dalvevikGameService gs;
	
	public bool isOuya = false;
	public bool customTimeWarning = false;
	
	private List<object> fleetList;
	
	private bool useIncluded = false;
	
	private Dictionary<string, dalvevikGameType> customScenarios;
	
	public static string[] raceNameList = {"Human", "Zurna", "Davul", "Santoor", "Udu"};
	
	public static string[] productIdentifiers = {"IAP_QUINTET_PACK"};
	
	// creates the global variables
	// @returns dalvevikGlobalVariables
	public static dalvevikGlobalVariables GetSceneGlobalVariables()
    {
		GameObject sceneGlobalVariables = GameObject.Find("GlobalVariables");
		
		if (sceneGlobalVariables == null)
		{
			sceneGlobalVariables = GameObject.Find("GlobalVariables(Clone)");
		}
		if (sceneGlobalVariables == null)
		{
			sceneGlobalVariables = (GameObject)Instantiate( Resources.Load( resourceGlobalVariables ) );
		    sceneGlobalVariables.GetComponent<dalvevikGlobalVariables>().Initialize();
		}
        return sceneGlobalVariables.GetComponent<dalvevikGlobalVariables>();
    }
	
	public void Initialize()
	{
		isOuya = IsOUYA();
		
		dalvevikAudio = dalvevikAudioController.GetSceneAudioController();
		
		quickTick = 0.3f;
		quickTickLeft = 0f;
		
		DontDestroyOnLoad(gameObject);
		dictionary = new System.Collections.Generic.Dictionary<string, string>();
		LoadObjectConfigs();
		LoadFleetTypes();
		LoadGameTypes();
		gs = dalvevikGameService.GetSceneGameService();
		
		isUpgraded = CheckUpgraded();
		if (defaultToFree) isUpgraded = true;
		if (IsUnityEditor()) 
		{
			nameUnlock = true;
			if (isPurchasedInEditor)
			{
				isUpgraded = true;
			}
		}
		initialized = true;
	}
	
	public static string ColorToRace(string s)
	{
		if (s.Contains("Alien")) return "Hive";
		else if (s.Contains("White")) return "Human";
		else if (s.Contains("Ship")) return "Human";
		else if (s.Contains("Yellow")) return "Zurna";
		else if (s.Contains("Red")) return "Davul";
		else if (s.Contains("Green")) return "Santoor";
		else if (s.Contains("Blue")) return "Udu";
		else if (s.Contains("Neutral-Solo")) s = "Target";
		return s;
	}
	
	private void LoadFleetTypes()
	{
		TextAsset txt = (TextAsset)Resources.Load( "json/fleets" );
		var dict = Json.Deserialize( txt.text ) as Dictionary<string,object>;
		fleetList = dict["fleets"] as List<object>;
	}
	
	public Dictionary<string, object> PickFleet(dalvevikLocation location)
	{
		string locationType = location.locationType;
		
		List<object> stuffList = new List<object>();
		for(int i = 0; i < fleetList.Count; i++)
		{
			var fleet = fleetList[i] as Dictionary<string, object>;
			
			string fleetLocationTypes = dalvevikGameType.GetString(fleet, "locationTypes");
			if (fleetLocationTypes.Contains(locationType))
			{
				stuffList.Add(fleet);
			}
			else
			{
				string fleetName = dalvevikGameType.GetString(fleet, "name");
				if (fleetName.Contains(locationType))
				{
					stuffList.Add(fleet);
				}
			}
		}
		if (stuffList.Count == 0)
		{
			return null;
		}
		int r = UnityEngine.Random.Range(0, stuffList.Count);
		return stuffList[r] as Dictionary<string, object>;
	}
	
	// loads the scenario game types from json
	public void LoadGameTypes()
	{
		TextAsset txt = (TextAsset)Resources.Load( "json/gametypes-top" );
		
		var dict = Json.Deserialize( txt.text ) as Dictionary<string,object>;
		List<object> gems = dict["scenarios"] as List<object>;
		
		
		int fakeIndex = 0;
		gameTypes = new dalvevikGameType[gems.Count + fakeIndex];
        int i = 0;
		
        for(i = 0; i < gems.Count; i++)
        {
            gameTypes[i] = new dalvevikGameType( gems[i] as Dictionary<string,object> );
        }
	}
	
	public bool HasScenario(string id)
	{
		dalvevikGameType gt = GetGameType(id);
		
		if (gt != null)
		{
			return true;
		}
		
		return false;
	}
	
	public void Set(string key, int val)
	{
		Set(key, val.ToString());
	}
	
	public void Set(string key, string val)
	{
		if (!initialized) Initialize();
		if (dictionary.ContainsKey(key) == false)
		{
			dictionary.Add(key, val);
		}
		else
		{
			dictionary[key] = val;
		}
	}
	
	public string Get(string key)
	{
		if (!initialized) Initialize();
		if (dictionary == null) Initialize();
		if (!dictionary.ContainsKey(key)) return string.Empty;
		return dictionary[key];
	}
	
	// returns the dalvevikGameType object
	// @returns dalvevikGameType
	public dalvevikGameType GetGameType()
	{
		string gametype = Get("gameType");
		return GetGameType(gametype);
	}
	
	public bool IsBuiltInGameType(string id)
	{
		foreach(dalvevikGameType gt in gameTypes)
		{
			if (gt.id == id) return true;
		}
		return false;
	}
	
	public dalvevikGameType GetGameType(string id)
	{
		foreach(dalvevikGameType gt in gameTypes)
		{
			if (gt.id == id) return gt;
		}
		
		if (gs != null && gs.customScenarioFileData != null && gs.customScenarioFileData.ContainsKey(id))
		{
			if (customScenarios == null)
			{
				customScenarios = new Dictionary<string, dalvevikGameType>();
			}
			if (customScenarios.ContainsKey(id))
			{
				return customScenarios[id];
			}
			dalvevikGameType gt = new dalvevikGameType();
			gt.ParseCustomScenario(gs.customScenarioFileData[id]);
			customScenarios.Add(id, gt);
			return gt;
		}
		
		if (gs == null) return null;
		if (gs.customList == null) return null;
		if (gs.customList.Count <= 0) return null;

		foreach(dalvevikGameType gt in gs.customList)
		{
			if (gt.id == id) return gt;
		}

		return null;
	}
	
	private void Update()
	{
		if (!initialized) Initialize();
		
		quickTickLeft = Mathf.Clamp(quickTickLeft-Time.deltaTime, 0f, quickTick);
		
		if (showDebug)
		{
			showDebug = false;
			DebugGlobalVariables();
		}
	}
	
	private bool backgroundLoadStarted = false;
	
	public void BackGroundLoad()
	{
		if (!initialized) Initialize();
		if (backgroundLoadStarted) return;
		
		backgroundLoadStarted = true;
	}
	
	private string FilterObjectName(string s)
	{
		int index = s.IndexOf("/");
		if (index <= 0) return s;
		
		return s.Substring(index+1);
	}
	
	public static string[] alienShipNames = {"Drone", "Fighter", "Cruiser", "Destroyer", "Battleship", "Sentry", "SentryII", "Mothership"};
	
	public static string AlienShipName(string s)
	{
		int i = NameToNumberOfPlayers(s);
		return alienShipNames[i-1];
	}
	
	public static int NameToNumberOfPlayers(string s)
	{
		if (s == "Solo") return 1;
		if (s == "Duet") return 2;
		if (s == "Trio") return 3;
		if (s == "Quartet") return 4;
		if (s == "Quintet") return 5;
		return 1;
	}
	
	public void DebugGlobalVariables()
	{
		Debug.Log("------------DebugGlobalVariables------------");
		foreach(string s in dictionary.Keys)
		{
			Debug.Log(s+": "+dictionary[s]);
		}
		Debug.Log("-------------------------------------------");
	}
	
	public void RequestProductInfo()
	{
	}
	
	public void RestorePurchase()
	{
	}
	
	
	
	public void SetUpgraded(bool b)
	{
		isUpgraded = b;
	}
	
	private float appStoreWait = 10f;
	private float appStoreWaitLeft = 0f;
	
	public bool IsUpgraded()
	{
		if (gs == null) gs = dalvevikGameService.GetSceneGameService();
		if (gs != null)
		{
			if (gs.IsUpgraded()) return true;
		}
		return isUpgraded;
	}
	
	private bool isUpgraded = false;
	
	private bool savedRes = false;
	
	public bool CheckUpgraded()
	{
		if (gs == null) gs = dalvevikGameService.GetSceneGameService();
		if (gs != null)
		{
			if (gs.isUpdated) return true;
		}
		
		string s = PlayerPrefs.GetString("PURCHASED", string.Empty);
		if (s == string.Empty) return false;
		if (!s.Contains(dalvevikGlobalVariables.productIdentifiers[0])) return false;
		
		return true;
	}

	public bool DisplayAds()
	{
		return false;
	}
	
	public static bool ShowQuit() 
	{
		if (IsDesktop()) { return true; }

		return false;
	}
	
	public static bool IsDesktop()
	{
		bool b = false;
		#if UNITY_ANDROID&&!OUYA 
		#elif UNITY_IOS
		#else
		b = true;
		#endif 
		return b;
	}
	
	public static bool IsIOS()
	{
		bool b = false;
		#if UNITY_ANDROID&&!OUYA 
		#elif UNITY_IOS
		b = true;
		#endif 
		return b;
	}
	
	public static bool IsMac()
	{
		bool b = false;
		
		#if UNITY_ANDROID&&!OUYA 
		#elif UNITY_IOS
		#else
		b = true;
		#endif 
		return b;
	}
	
	public static bool IsPC()
	{
		bool b = false;
		#if UNITY_ANDROID&&!OUYA 
		#elif UNITY_IOS
		#else
		#endif 
		return b;
	}
	
	public static bool IsWebPlayer()
	{
		bool b = false;
		
		#if UNITY_ANDROID&&!OUYA 
		#elif UNITY_IOS 
		#elif UNITY_WIIU 
		#elif UNITY_TV_C
		#elif UNITY_BB10
		#else
		#endif 
		return b;
	}
	
	public static bool IsLinux()
	{
		bool b = false;
		#if UNITY_ANDROID&&!OUYA 
		#elif UNITY_IOS 
		#elif UNITY_WIIU 
		#elif UNITY_TV_C
		#elif UNITY_BB10
		#else
		#endif 
		return b;
	}
	
	public static bool IsAndroid()
	{
		bool b = false;
		#if UNITY_ANDROID&&!OUYA 
		#elif UNITY_IOS 
		#elif UNITY_WIIU 
		#elif UNITY_TV_C
		#elif UNITY_BB10
		#else
		#endif 
		return b;
	}
	
	public static bool IsMobileDevice()
	{
		bool b = false;
		#if UNITY_ANDROID&&!OUYA 
		b = true;
		#elif UNITY_IOS 
		b = true;
		#elif UNITY_WIIU 
		b = true;
		#elif UNITY_BB10
		b = true;
		#else
		#endif 
		
		if (IsOUYA()) return false;
		
		return b;
	}
	
	public static bool OKToBeTakei()
	{
		bool b = true;
		
		#if UNITY_WIIU 
		b = false;
		#elif UNITY_TV_C
		b = false;
		#endif 
		
		return b;
	}
	
	public static bool SloMo()
	{
		if (IsOUYA()) return true;
		if (IsMobileDevice())
		{
			return false;
		}
		
		return false;
	}
	
	public static void SloMoObject(GameObject go)
	{
		if (!SloMo() && !IsOUYA()) return;
		
		if (go.name == "DirectionalLight" || go.name == "LocalDirectionalLight")
		{
			Debug.Log("SloMo: DirectionalLight");
			
			Light l = go.GetComponent<Light>();
			
			l.flare = null;
			return;
		}
		
		if (go.name == "SpaceAnomoly")
		{
			return;
		}
		
		Light[] lights = go.GetComponentsInChildren<Light>();
		if (lights != null)
		{
			if (lights.Length > 0)
			{
				for (int i = 0; i < lights.Length; i++)
				{
					lights[i].enabled = false;
				}
			}
		}
		
		FlashingLight[] fLights = go.GetComponentsInChildren<FlashingLight>();
		if (fLights != null)
		{
			if (fLights.Length > 0)
			{
				for (int i = 0; i < fLights.Length; i++)
				{
					fLights[i].enabled = false;
				}
			}
		}
	}
	
	private int savedWidth = 1024;
	private int savedHeight = 768;
	
	public void SaveRes()
	{
		if (!Screen.fullScreen)
		{
			savedWidth = Screen.width;
			savedHeight = Screen.height;
		}
		savedRes = true;
	}
	
	// Ask fullscreen
	public static bool AskFullScreen()
	{
		bool b = false;
		
		#if UNITY_ANDROID&&!OUYA 
		#elif UNITY_IOS 
		#else
		b = true;
		#endif 
		return b;
	}
	
	public void SetFullScreen()
	{
		Debug.Log("SetFullScreen (Resolution): "+Screen.currentResolution.width.ToString()+"x"+Screen.currentResolution.height.ToString());
		if (IsOUYA())
		{
		}
		else
		{
			Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true );
		}
	}
	public void SetWindow()
	{	
		Debug.Log("SetWindow: "+savedWidth.ToString()+"x"+savedHeight.ToString());
		if (savedRes)
		{
			Screen.SetResolution(savedWidth, savedHeight, false );
		}
		else
		{
			Screen.fullScreen = false;
		}
	}
	
	public void Quit()
	{
		if (gs != null)
		{
			gs.RequestTerminateSession();
		}
	}
	public void ApplicationQuit()
	{
		Application.Quit();
	}
	
	public static bool IsOUYA()
	{
		if (OuyaSDK.IsOUYA()) return true;
		return false;
	}
	
	public static bool HasKeyboard()
	{
		if (IsMobileDevice()) return false;
		return true;
	}
	
	public static bool MightHaveJoystick()
	{
		return true; 
	}
	
	public static bool IsUnityEditor() 
	{
		bool b = false;
		#if UNITY_EDITOR
		b = true;
		#endif
		return b;
	}
	
	
	private void PlaySoundEffect(AudioClip audioClip)
	{
		quickTickLeft = quickTick;
		
		if (dalvevikAudio == null)
		{
			dalvevikAudio = dalvevikAudioController.GetSceneAudioController();
			
			if (dalvevikAudio == null)
			{
				return;
			}
		}
		
		Vector3 pos = Vector3.zero;
		if (Camera.main != null)
		{
			pos = Camera.main.transform.position;
		}
		dalvevikAudio.PlaySoundEffect(audioClip, pos);
	}

	public void PlayButtonPress()
	{
		PlaySoundEffect(buttonPress);
	}
	
	public void PlayButtonSelect()
	{
		PlaySoundEffect(buttonSelect);
	}
	
	public void PlayChirp()
	{
		PlaySoundEffect(chirp);
	}

	
	public static int CheckInt(string s)
	{
		int r = 0;
		int.TryParse(s, out r);
		return r;
	}

	public static float CheckFloat(string s)
	{
		string s2 = s.Replace("%", string.Empty);
		float r = 0;
		#if UNITY_WIIU 
		r = ParseUtils.ParseFloat(s2);
		#elif UNITY_TV_C
		r = tvOS.ParseFloat(s2);
		#else
		float.TryParse(s2, out r);
		#endif
		return r;
	}
	
	// saves during jump
	public float shieldBeforeJump = 0;
	public float hullBeforeJump = 0;
	public float distressCallbeforeJump = 0;
	public bool  storedScoreBeforeJump = false;
	public int aiKillsBeforeJump = 0;
	public int playerKillsBeforeJump = 0;
	public int deathsBeforeJump = 0;
	public int pointsBeforeJump = 0;
	
	// resets the saves, in case we dont want them
	public void ResetJumpSaves()
	{
		hullBeforeJump = 0;
		shieldBeforeJump = 0;
		distressCallbeforeJump = 0;
		storedScoreBeforeJump = false;
		aiKillsBeforeJump = 0;
		playerKillsBeforeJump = 0;
		deathsBeforeJump = 0;
		pointsBeforeJump = 0;
	}
	
	
	// setup warp
	public string nextDesiredScenario = string.Empty;
	public string nextDesiredScenarioName = string.Empty;
	public string currentCoords = string.Empty;
	public string nextDesiredLocation = string.Empty;
	public int nextDesiredFaction = -1;
	public string currentMissionInfo = string.Empty;
	public string currentInstance = string.Empty;
	
	private string currentPlaylist = string.Empty;
	public string GetCurrentPlaylist() { return currentPlaylist; }
	public void SetCurrentPlaylist(string s) { currentPlaylist = s; }
	
	public float customTimeLeft = -1;
	public string customScoreHTML = string.Empty;
	public string customScoreCSS = string.Empty;
	
	public string exFile = string.Empty;
	public string localShipResource = string.Empty;
	public string localShipName = string.Empty;
	
	public object localShipLayout;
	
	public int voiceChatEnabled = 1;
	public int voiceEchoCancel = 1;
	
	public bool waitingForAppStore = false;
	
	public float quickTick = 0.5f;
	public float quickTickLeft = 0;
	
	public bool warpSequenceStarted = false;
	public bool warpSequenceActivated = false;
	public bool forcedHome = false;
	
	public void ClearWarp()
	{
		warpSequenceStarted = false;
		warpSequenceActivated = false;
		nextDesiredLocation = string.Empty;
	}
	
	// calculate distance
	// @params: String currentCoords, String nextDesiredLocation
	// @returns: float
	public float WarpDistance(string currentCoords, string nextDesiredLocation)
	{
		float distance = 1f;
		try
		{
			string[] coords = currentCoords.Split(new char[]{','});
			string[] desiredCoords = nextDesiredLocation.Split(new char[]{','});
			
			Vector2 souceCoords = new Vector2(dalvevikGlobalVariables.CheckInt(coords[0]), dalvevikGlobalVariables.CheckInt(coords[1]));
			Vector2 targetCoords = new Vector2(dalvevikGlobalVariables.CheckInt(desiredCoords[0]), dalvevikGlobalVariables.CheckInt(desiredCoords[1]));
			distance = Vector2.Distance(souceCoords, targetCoords);
			if (distance < 1f) distance = 1f;
		}
		catch 
		{
			distance = 1f;
		}
		return distance;
	}
	
	// Perform raycast for jitter-free AI targeting
	public static bool RayCastToTargetAdvanced(Transform currentObject, dalvevikStats currentStats, GameObject targetObject, dalvevikStats targetObjectStats, dalvevikShipComponent shipComponent, bool testForLock, out RaycastHit hitInfoOut)
	{
		hitInfoOut = new RaycastHit();
		
		if (currentObject == null) 
		{
			return false;
		}
		
		if (currentStats == null) 
		{
			return false;
		}
		
		float ray = 50000;
		
		Vector3 forward = currentObject.forward;
		
		if (targetObject != null)
		{
			forward = (targetObject.transform.position-currentObject.position).normalized;
		}
		
		if (shipComponent != null)
		{
			ray = shipComponent.CalculatedRange();
			
			float angleFirstToSecond = Vector3.Angle(forward, currentObject.forward);
			
			if (angleFirstToSecond > shipComponent.firingArc/2f && shipComponent.firingArc != 0f && shipComponent.firingArc != 360f)
			{
				forward = currentObject.forward;
			}
			
			if (testForLock && ((dalvevikWeapon)shipComponent).lockStatus != dalvevikWeapon.LockStatus.Locked)
			{
				forward = currentObject.forward;
			}
		}
		if (ray <= 0f) ray = 1f;
		RaycastHit[] hitInfo = Physics.RaycastAll(currentObject.position, forward, ray, layersForRayCasting);
		
		if (hitInfo == null) 
		{
			return false;
		}
		if (hitInfo.Length <= 0)
		{
			return false;
		}
		
		bool hit = false;
		float distanceToTarget = float.MaxValue;
		float distanceToFirstHit = float.MaxValue;
		RaycastHit hitToTarget = new RaycastHit();
		
		foreach(RaycastHit h in hitInfo)
		{
			if (h.collider.enabled == false)
			{
				continue;
			}
			
			
			if (h.collider.isTrigger)
			{
				dalvevikShieldSegment shieldSeg = h.collider.GetComponent<dalvevikShieldSegment>();
				if (shieldSeg == null)
				{
					continue;
				}
			}

			dalvevikStats psStats = dalvevikStats.GetObjectStats(h.collider.gameObject);
			
			if (psStats != null)
			{
				// skip anything we hit firing	
				if (psStats.objectName == currentStats.objectName)
				{
					continue;
				}
				
				bool isTarget = false;
				
				if (targetObjectStats != null)
				{
					if (psStats.objectName == targetObjectStats.objectName)
					{
						isTarget = true;
					}
				}
				
				if (isTarget)
				{
					hit = true;
					distanceToTarget = h.distance;
					hitToTarget = h;
				}
				else if (h.distance < distanceToFirstHit)
				{
					distanceToFirstHit = h.distance;
					hitInfoOut = h;
				}
			}
			else
			{
				if (h.distance < distanceToFirstHit)
				{
					distanceToFirstHit = h.distance;
					hitInfoOut = h;
				}
			}
		}
		
		if (hit == false)
		{
			return false;
		}
		
		if (distanceToTarget < distanceToFirstHit)
		{
			hitInfoOut = hitToTarget;
			return true;
		}
		
		return false;
	}
	
	public static string UpperCaseFirstLetter(string s)
	{
		if (s == string.Empty) return s;
		if (s.Length <= 1) return s.ToUpper();
		
		return char.ToUpper(s[0]) + s.Substring(1);
	}
	
	// resources need to have the correct folder structure for loading
	// if this does not give back a valid folder look at the filter below
	// and add a condition
	public static string ResourceFolder(string resourcePath)
	{
		if (resourcePath.Contains("/")) return resourcePath;
		
		string folder = string.Empty;
		if (resourcePath.StartsWith("White-")) folder = "Ships/";
		if (resourcePath.StartsWith("Ship-")) folder = "Ships/";
		if (resourcePath.StartsWith("Human-")) folder = "Ships/";
		if (resourcePath.StartsWith("Blue-")) folder = "Blues/";
		if (resourcePath.StartsWith("Red-")) folder = "Reds/";
		if (resourcePath.StartsWith("Green-")) folder = "Greens/";
		if (resourcePath.StartsWith("Yellow-")) folder = "Yellows/";
		if (resourcePath.StartsWith("Alien-")) folder = "Aliens/";
		if (resourcePath == "ScienceStation") folder = "Environment/";
		if (resourcePath == "Outpost") folder = "Environment/";
		if (resourcePath == "SpaceAnomoly") folder = "Environment/";
		if (resourcePath == "FriendlyAnomoly") folder = "Environment/";
		if (resourcePath == "Transport") folder = "Scenarios/";
		if (resourcePath == "TransportShip") folder = "Scenarios/";
		if (resourcePath == "Point") folder = "Scenarios/";
		if (resourcePath == "AlienBomb") folder = "Scenarios/";
		if (resourcePath.Contains("-Thing-")) folder = "Things/";
		
		return folder;
	}
	
	// Level Sources
	public static string resourceAlienSolo = "Aliens/Alien-Solo";
	public static string resourceAlienDuet = "Aliens/Alien-Duet";
	public static string resourceAlienTrio = "Aliens/Alien-Trio";
	public static string resourceAlienQuartet = "Aliens/Alien-Quartet";
	public static string resourceAlienQuintet = "Aliens/Alien-Quintet";
	public static string resourceAlienSentry = "Aliens/Alien-Sentry";
	public static string resourceAlienSentryII = "Aliens/Alien-SentryII";
	public static string resourceAlienMothership = "Aliens/Alien-Mothership";
	
	public static string resourceShipSolo = "Ships/Ship-Solo";
	public static string resourceShipDuet = "Ships/Ship-Duet";
	public static string resourceShipTrio = "Ships/Ship-Trio";
	public static string resourceShipQuartet = "Ships/Ship-Quartet";
	public static string resourceShipQuintet = "Ships/Ship-Quintet";
	public static string resourceShipEscapePod = "Ships/Ship-EscapePod";
	
	public static string resourceScenarioTransport = "Scenarios/TransportShip";
	public static string resourceScenarioTransportAD = "Scenarios/TransportShipAD";
	public static string resourceScenarioAlienTransport = "Scenarios/AAAlienTransportShip";
	public static string resourceScenarioAlienMissile = "Scenarios/AlienBomb"; // in scenarios, as it should never be seen by users
	
	public static string resourceVersion = "UI/Version";
	public static string resourceGlobalVariables = "UI/GlobalVariables";
	public static string resourceSceneController = "UI/SceneController";
	public static string resourceUIController = "UI/UIController";
	public static string resourceShipConsoleController = "UI/ShipConsoleController";
	public static string resourceRadar = "UI/Radar";
	public static string resourceMainCamera = "UI/MainCamera";
	public static string resourceAssets = "UI/Assets";
	
	public static string resourceEnvironmentAeon = "Environment/Aeon";
	public static string resourceEnvironmentOutpost = "Environment/Outpost";
	public static string resourceEnvironmentScienceStation = "Environment/ScienceStation";
	public static string resourceEnvironmentWarpTunnel = "Environment/WarpTunnel";
	public static string resourceEnvironmentAsteroidsTurrets = "Environment/AsteroidTurrets";
	
	public static string resourceEnvironmentBase = "Environment/Base";
	public static string resourceEnvironmentBaseBig = "Environment/BaseBig";
	public static string resourceEnvironmentHedronBase = "Environment/HedronBase";
	public static string resourceEnvironmentFlag = "Environment/Flag";
	public static string resourceEnvironmentFlagAdvanced = "Environment/FlagAdvanced";
	public static string resourceEnvironmentSoccerBall = "Environment/SoccerBall";
	
	public static string resourceEnvironmentPolyHedron = "Environment/PolyHedron";
	public static string resourceEnvironmentRing = "Environment/Ring";
	public static string resourceEnvironmentGiantRock = "Environment/GiantRock";
	
	public static string resourceEnvironmentFriendlyAnomoly = "Environment/FriendlyAnomoly";
	public static string resourceEnvironmentSpawningPoints = "Environment/SpawningPoints";
	public static string resourceEnvironmentAlienGate = "Environment/AlienGate";
	public static string resourceEnvironmentAlienGateLock = "Environment/AlienGateLock";
	
	public static string resourceEnvironmentSplashDamage = "Environment/SplashDamage";
	public static string resourceEnvironmentPushForce = "Environment/PushForce";
	
	public static string resourceEnvironmentPlanetRed = "Environment/PlanetRed";
	public static string resourceEnvironmentStarRed = "Environment/LocalStarLargeRed";
	public static string resourceEnvironmentRedStation = "Environment/RedStation";
	
	public static string resourceEnvironmentPlanetBlue = "Environment/PlanetBlue";
	public static string resourceEnvironmentStarBlue = "Environment/LocalStarBlue";
	
	public static string resourceEnvironmentPlanetGreen = "Environment/PlanetGreen";
	public static string resourceEnvironmentStarGreen = "Environment/LocalStarGreen";
	
	public static string resourceEnvironmentStarNone = "Environment/LocalStarNone";
	
	public static string resourceEnvironmentStarLight = "Environment/LocalStarLight";
	public static string resourceEnvironmentPlanetEarth = "Environment/PlanetEarth";
	public static string resourceEnvironmentStarEarth = "Environment/LocalStarEarthSun";
	
	public static string resourceEnvironmentStarYellow = "Environment/LocalStarYellow";
	public static string resourceEnvironmentPlanetYellow = "Environment/PlanetYellow";
	
	public static string resourceFakeTarget = "Aliens/fakeTarget";
	
	public static string resourceThings = "Things/";
	
	// find the main camera.  This is needed after loading a scene in using LoadAssetBundle
	// Unfortunatly, Camera.main doesn't work unless this is a stationary object, well under the hierchy too, cannot be a child object
	// @returns Camera
	public static Camera FindMainCamera()
	{
		if (Camera.main != null) return Camera.main;
		
		GameObject go = GameObject.Find("Main Camera");
		if (go != null)
		{
			return go.GetComponent<Camera>();
		}
		
		return null;
	}
	
	public bool UseEx()
	{
		if (exFile == string.Empty) return false;
		if (IsUnityEditor()) return true;
		if (dalvevikNetworkController.GetSceneNetworkController().networkSystem == dalvevikNetworkController.NetworkSystem.LAN) return true;
		return false;
	}
	
	// load the ex file
	// @params: string URL
	public void LoadEx(string URL, dalvevikChat chat)
	{
		if (URL == string.Empty)
		{
			chat.AddErrorMessage("URL Can not be blank");
			return;
		}
		
		StartCoroutine(ExWebRequest(URL, chat));
	}
	
	// web request for ex files,
	// @params: string URL, dalvevikChat chat
	private IEnumerator ExWebRequest(string URL, dalvevikChat chat)
	{
		WWW www = new WWW(URL);
		yield return www;
		bool hasError = false;
		if (www.error != null)
		{
			if (www.error != string.Empty)
			{
				hasError = true;
				chat.AddErrorMessage("LoadEx Failed: " + www.error);
			}
		}

		if (!hasError)
		{
			exFile = www.text;
			chat.AddLogMessage("LoadEx OK!");
		}
    }
	
	// find a transform child
	// @params: Transform start, string name
	// @returns: Transform
	public static Transform FindChildTrandform(Transform start, string name)
	{
		Component[] children = start.GetComponentsInChildren(typeof(Transform), true);
		if (children == null)
		{
			return null;
		}
		
		if (children.Length <= 0)
		{
			return null;
		}
		
		for (int i = 0; i < children.Length; i++)
		{
			Transform t = (Transform)(children[i]);
			if (t.name == name) 
			{
				return t;
			}
		}
		return null;
	}
	
	public static byte[] GetBytes(string str)
	{
		byte[] bytes = new byte[str.Length * 2];
		System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
		return bytes;
	}
	
	public static byte[] CompressBytes(byte[] inputBuffer) 
	{
		byte[] buffer = new byte[inputBuffer.Length * 2];
		Lzf.LZF compressor = new Lzf.LZF();
		int length = compressor.Compress(inputBuffer, inputBuffer.Length, buffer, buffer.Length);
		byte[] buffer2 = new byte[length];
		System.Buffer.BlockCopy(buffer, 0, buffer2, 0, length);
		return buffer2;
	}

	public static byte[] DecompressBytes(byte[] inputBuffer, int originalSize) 
	{
		byte[] buffer = new byte[originalSize * 2];
		Lzf.LZF compressor = new Lzf.LZF();
		int length = compressor.Decompress(inputBuffer, inputBuffer.Length, buffer, buffer.Length);
		byte[] buffer2 = new byte[length];
		System.Buffer.BlockCopy(buffer, 0, buffer2, 0, length);
		return buffer2;
	}
	
	public static string GetString(byte[] bytes)
	{
		char[] chars = new char[bytes.Length / 2];
		System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
		return new string(chars);
	}
	
	private Dictionary<string, dalvevikStringCache> stringCacheDict;
	
	public bool NeedsUpdate(string id, string value)
	{
		if (stringCacheDict == null) ClearCache();
		
		if (!stringCacheDict.ContainsKey(id))
		{
			dalvevikStringCache c = new dalvevikStringCache();
			c.id = id;
			c.currentValue = value;
			stringCacheDict.Add(id, c);
			return true;
		}
		dalvevikStringCache c2 = stringCacheDict[id];
		if (c2.currentValue != value)
		{
			c2.currentValue = value;
			stringCacheDict[id] = c2;
			return true;
		}
		return false;
	}
	
	public void RemoveCache(string key)
	{
		if (stringCacheDict == null) return;
		
		if (!stringCacheDict.ContainsKey(key)) return;
		stringCacheDict.Remove(key);
	}
	
	public void ClearCache()
	{
		stringCacheDict = new Dictionary<string, dalvevikStringCache>();
	}
	
	public Dictionary<string, dalvevikConfig> configList;
	
	private void LoadObjectConfigs()
	{
		if (configList == null)
		{
			configList = new Dictionary<string, dalvevikConfig>();
		}
		
		LoadConfig("json/config-white");
		LoadConfig("json/config-yellow");
		LoadConfig("json/config-red");
		LoadConfig("json/config-green");
		LoadConfig("json/config-blue");
		LoadConfig("json/config-alien");
	}
	
	// loads a bunch of configuration json files to make some objects
	private void LoadConfig(string configFile)
	{
		TextAsset txt = (TextAsset)Resources.Load( configFile );
		
		var dict = Json.Deserialize( txt.text ) as Dictionary<string,object>;
		
		List<object> cfg = dict["config"] as List<object>;
		
		int cfgSize = cfg.Count;
		if (cfgSize <= 0) return;
		for (int i = 0; i < cfgSize; i++)
		{
			var tempDict = cfg[i] as Dictionary<string,object>;
			
			dalvevikConfig newConfig = new dalvevikConfig(tempDict);
			
			if (configList.ContainsKey(newConfig.id))
			{
				configList.Remove(newConfig.id);
			}
			
			configList.Add(newConfig.id, newConfig);
		}
	}
	
	public static string CFMXEncrypt( string message, string key )
	{
		RailoUtil.RailoCFMXCompat compat = new RailoUtil.RailoCFMXCompat();
		byte[] bytes = System.Text.Encoding.ASCII.GetBytes( message );
		byte[] enc = compat.transformString( key, bytes );
		
		string encHash = "";
		for (int i = 0; i < enc.Length; i++)
		{
			encHash += enc[i].ToString("X2");
		}
		
		return encHash;
	}
	
	public static string CalculateMD5Hash(string input)
    {
        // step 1, calculate MD5 hash from input
        MD5 md5 = MD5.Create();
        byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
        byte[] hash = md5.ComputeHash(inputBytes);
		string encHash = "";
		for (int i = 0; i < hash.Length; i++)
		{
			encHash += hash[i].ToString("X2");
		}
		return encHash;
    }
	
	// my lerp
	public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
	{
		if (t <= 0f)
		{
			return a;
		}
		if (t >= 1f)
		{
			return b;
		}
		
		Vector3 r = Vector3.Lerp(a,b,t);
		
		if (float.IsNaN(r.x))
		{
			r.x = Mathf.Lerp(a.x, b.x, t);
		}
		if (float.IsNaN(r.y))
		{
			r.y = Mathf.Lerp(a.y, b.y, t);
		}
		if (float.IsNaN(r.z))
		{
			r.z = Mathf.Lerp(a.z, b.z, t);
		}
		return r;
    }
	
	public static Vector3 SuperSmoothLerp(Vector3 x0, Vector3 y0, Vector3 yt, float t, float k) {
		Vector3 f = x0 - y0 + (yt - y0) / (k * t);
		return yt - (yt - y0) / (k * t) + f * Mathf.Exp(-k * t);
	}
}
