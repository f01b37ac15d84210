/*
 * Connects the client to a remote game service and a second event web API, and handles scripts
 * fetched from URLs. Each Request method builds a form with an "action" field, usually with the
 * session id, and starts WebRequest. WebRequest posts it and passes the JSON reply to ParseData,
 * which fills the session, account flags, instances, chat text and custom scenario data. WebAPI
 * encrypts an event query for the second endpoint, and WebAPIRequest sends the reply to
 * UpdateMapData or to the action controller's script parser. SendToEventSystem passes messages to
 * a local event document and a UDP socket, while Update runs request timeouts and periodic pings.
 * Start must run first, because it fetches the scene components and creates the dictionaries that
 * the other methods use.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System.Net.Sockets;
using System.Net;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

// This is a client-side service connector, that provides interconnectivity with a server-side "Game Service".
// All this does is provide high level parameters to a central system to process (such as user login info, etc)
//
// It also provides the toplevel feature processing for a "player account", such as the map data sent by the web API.

public class dalvevikGameService : MonoBehaviour
{
	/// <summary>
	/// Every WebRequest posts to this URL. UseSSL can only change its scheme where it contains
	/// "http:".
	/// </summary>
	private string webServiceURL = "https://www.gameservice.example/webservices/gs.aspx";
	/// <summary>
	/// Base URL for WebAPI. A "webapi" line in a GM script replaces it, and an empty value makes
	/// WebAPI return at once.
	/// </summary>
	private string webAPI = "https://www.eventapi.example/index.cfm?fuseaction=IncomingMessage";

	/// <summary>
	/// Set to a user-facing message when a status code fails, a connection fails, a guest request
	/// times out or a WebAPI login is rejected. Nothing in this class resets it to empty.
	/// </summary>
	public string errorPending = string.Empty;

	// The player's session id
	private string session_id = string.Empty;
	/// <summary>
	/// Rebuilt from a "keylist" response line as each entry followed by a pipe, so "keylist|a|b"
	/// gives "a|b|".
	/// </summary>
	private string keylist = string.Empty;
	/// <summary>
	/// Either "host" or "host:port". Start reads it from PlayerPrefs and a GM script can set it.
	/// While it is empty, no UDP messages are sent.
	/// </summary>
	public string EventServerAddress;

	/// <summary>
	/// Set by the "upgraded" or "superadmin" key entries and cleared by Clear. IsUpgraded also
	/// returns true in offline and LAN modes.
	/// </summary>
	public bool isUpdated;
	public bool isGuest;
	public string userName = string.Empty;
	public string factionInitials = string.Empty;
	public string rankInitials = string.Empty;
	private string rememberMeKey = string.Empty;

	private string systemInfo = "U"; // The OS designation sent to the web service.

	public string currentScript = string.Empty;
	public bool betaAccess;
	public bool isSYSOP;
	/// <summary>
	/// Read through HasTrio, which also returns true in offline or LAN mode, or in the editor when
	/// hasTrioInEditor is set.
	/// </summary>
	private bool hasTrio;
	public bool hasTrioInEditor;
	/// <summary>
	/// This field and the next two are filled from lines in the login response and sent back later
	/// by WebAPIQLogin.
	/// </summary>
	private string uid = string.Empty;
	private string qhash = string.Empty;
	private string email = string.Empty;
	public bool webAPILoginSuccessful;

	/// <summary>
	/// The key that CFMXEncrypt uses on every WebAPI query.
	/// </summary>
	public string webAPIKey = "YOUR_WEB_API_KEY";
	/// <summary>
	/// A value of zero or less makes SendToEventSystem drop every message. Start loads it from
	/// PlayerPrefs with a default of 1.
	/// </summary>
	public int eventSystemEnabled = 1;
	public int processAllShipMessages = 1;

	private dalvevikUIBuilder uiBuilder;
	private dalvevikNetworkController dalvevikNet;
	private dalvevikGlobalVariables dalvevikGlobal;
	private dalvevikOptions options;
	private dalvevikAction actionController;
	/// <summary>
	/// Counted up by Update only while pendingRequest is set. Only RequestGuest sets
	/// pendingRequest, and a completed WebRequest clears it.
	/// </summary>
	private float timeSinceRequest;
	private bool pendingRequest;

	private dalvevikChat chat;
	/// <summary>
	/// Keyed by instance_id. An "instancelist" response replaces the whole dictionary, while
	/// "instance" lines add to it or overwrite entries.
	/// </summary>
	public Dictionary<string, dalvevikInstance> instanceList;
	public Dictionary<string, dalvevikEventScript> scriptList;
	/// <summary>
	/// Lets messages from interfaces not tagged LocalPlayer reach the event system, but only when
	/// the network mode is not Internet.
	/// </summary>
	public bool sendAllMessages;
	/// <summary>
	/// Raw scenario details JSON per scenario id, stored by SetDetails.
	/// </summary>
	public Dictionary<string, string> customScenarioFileData;
	public string chatData = string.Empty;
	/// <summary>
	/// Holds the same text as chatData whenever a chat action arrives.
	/// </summary>
	public string userSessionList = string.Empty;

	private float pingServerTime = 120f; // Seconds between server pings.
	/// <summary>
	/// Starts at zero, so the first Update already reaches the ping check and resets the countdown
	/// to 120 seconds. The ping itself is sent only if a session exists.
	/// </summary>
	private float pingServerTimeLeft;

	private float pingInstanceTime = 30f; // Seconds between instance pings.
	/// <summary>
	/// Counts down to the next instance ping. InstancePing and InstancePingTimeSet move it
	/// directly.
	/// </summary>
	private float pingInstanceTimeLeft;

	public bool ignoreMinShipsAndTeams;

	/// <summary>
	/// The socket and endpoint are created by SetupUDPServer and used by SendToUDPServer.
	/// </summary>
	private Socket udpSocket;
	private IPEndPoint ep;

	/// <summary>
	/// When false, the next SendToUDPServer call runs SetupUDPServer again. A changed event server
	/// address in a GM script clears it.
	/// </summary>
	private bool UDPSetup;

	/// <summary>
	/// A one-shot flag. The Update timeout sets it so that the late reply's error message is not
	/// shown as well. WebRequest clears it after each completed request.
	/// </summary>
	private bool ignoreError;
	private bool autoLogin; // The pending login is the remember-me auto login.
	/// <summary>
	/// After a connection error is shown, this holds 600 seconds. While it stays above zero,
	/// further timeout and resolve-host errors are not shown. Update counts it down.
	/// </summary>
	private float timedOutWarning;
	private float timedOutWarningMax = 600f;

	public int kioskMode;

	/// <summary>
	/// When set, SendToEventSystem also runs each message through this document's triggers locally.
	/// </summary>
	public dalvevikEventServer.dalvevikEventDocument eventDoc;

	public string customScenarioData = string.Empty;
	/// <summary>
	/// Parsed from the "customscenariolist" data. Entries are dictionaries read with the keys "id"
	/// and "name".
	/// </summary>
	public List<object> customScenarios;
	
	// Use this for initialization
	void Start ()
	{	
		// Later methods use these scene components without null checks, so they must exist before
		// any request or event is sent.
		uiBuilder = dalvevikUIBuilder.GetSceneUIBuilder();
		dalvevikNet = dalvevikNetworkController.GetSceneNetworkController();
		dalvevikGlobal = dalvevikGlobalVariables.GetSceneGlobalVariables();
		options = dalvevikOptions.GetSceneOptions();
		chat = dalvevikChat.GetSceneChat();
		actionController = dalvevikAction.GetSceneActionController();

		systemInfo = GetSystemAbbrev();

		instanceList = new Dictionary<string, dalvevikInstance>();
		scriptList = new Dictionary<string, dalvevikEventScript>();

		customScenarioFileData = new Dictionary<string, string>();

		EventServerAddress = PlayerPrefs.GetString("EventServerAddress", string.Empty);
		eventSystemEnabled = PlayerPrefs.GetInt("eventSystemEnabled", 1);
		processAllShipMessages = PlayerPrefs.GetInt("processAllShipMessages", 1);

		int data = 0;
		data = PlayerPrefs.GetInt("SendAllMessages", 0);

		// Any nonzero stored value turns on sendAllMessages.
		if (data != 0)
		{
			sendAllMessages = true;
		}
		
		// With no stored address, no socket is created here. SendToUDPServer returns early until a
		// GM script sets an address.
		if (EventServerAddress != string.Empty)
		{
			SetupUDPServer();
		}
	}
		
	private void SetupUDPServer()
	{
		// The flag is cleared first so that any early return leaves setup marked as not done, and
		// the next send tries again.
		UDPSetup = false;

		EventServerAddress = EventServerAddress.Trim();
		
		if (EventServerAddress == string.Empty)
			return;
		
		string serverAddress = EventServerAddress;
		// The default port, used when the address has no colon.
		int serverPort = 5555;
		
		// For example, "events.local:6000" splits into "events.local" and "6000", giving port
		// 6000. Any pieces after a second colon are ignored.
		string[] bits = EventServerAddress.Split(':');
		
		if (bits.Length > 1)
		{
			serverAddress = bits[0];
			serverPort = dalvevikGlobalVariables.CheckInt(bits[1]);
		}
		
		// now resolve via DNS name
		try
		{
			// The first resolved address is used. If resolution fails, the method returns with
			// UDPSetup still false, so each later send tries the lookup again.
			IPHostEntry hostEntry = Dns.GetHostByName(serverAddress);
			ep = new IPEndPoint(hostEntry.AddressList[0], serverPort);
			
			// An IPv4 datagram socket. It has no connection step, and each message goes out with
			// SendTo to the stored endpoint.
			udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram,
			                       ProtocolType.Udp);
		}
		catch
		{
			return;
		}

		UDPSetup = true;
	}

	// Fetches the "Remember Me" key, stored inside PlayerPrefs.
	public string GetRememberMeKey()
	{
		// Returns the saved "rk" value, or the in-memory key when nothing is saved.
		return PlayerPrefs.GetString("rk", rememberMeKey);
	}
	
	public void UseSSL()
	{
		webServiceURL = webServiceURL.Replace("http:", "https:");
	}
	
	/// <summary>
	/// Returns null when there is no scene controller object, and also when that object has no
	/// component of this type.
	/// </summary>
	public static dalvevikGameService GetSceneGameService()
	{
		GameObject controller = dalvevikSceneController.GetSceneControllerGameObject();
		
		if (controller == null)
			return null;
		
		dalvevikGameService service;
		service = controller.GetComponent<dalvevikGameService>();
		return service;
	}
	
	// Attempts a login with the last set userName/Password combination that was used.
	public void AutoLogin()
	{	
		// Uses the saved login name and prefers the in-memory key over the saved one. Nothing is
		// sent unless both are non-empty. Passing rememberMe as true saves the name again.
		string userName = PlayerPrefs.GetString("txtLogin");
		string thePassword = rememberMeKey;
		
		if (thePassword == string.Empty)
		{
			thePassword = GetRememberMeKey();
		}
		
		if (thePassword == string.Empty)
			return;
		
		if (userName == string.Empty)
			return;		
		
		RequestLogin(userName, thePassword, true);		
		autoLogin = true; // After RequestLogin, which clears it for a login the user makes.
	}

	public void GuestLogin()
	{
		RequestGuest();
	}

	/// <summary>
	/// Marks the client as a guest without contacting the server. The session id stays empty, so
	/// the session requests and the server pings do not run.
	/// </summary>
	public void ForceGuestLogin()
	{
		Clear(true);
		isGuest = true;
	}

	// Used for clearing a session state.
	public void Clear(bool clearRememberMe)
	{
		// Resets only the session and account fields. The saved login name in "txtLogin" survives
		// even with clearRememberMe, unlike ClearRememberMe.
		session_id = string.Empty;
		keylist = string.Empty;
		isUpdated = false;
		isGuest = false;
		chatData = string.Empty;
		userName = string.Empty;
		factionInitials = string.Empty;
		rankInitials = string.Empty;
		hasTrio = false;
		betaAccess = false;
		isSYSOP = false;
		uid = string.Empty;
		qhash = string.Empty;
		email = string.Empty;
		
		if (clearRememberMe)
		{
			rememberMeKey = string.Empty;
			PlayerPrefs.DeleteKey("rk");
		}		
	}

	public void Logout()
	{
		Clear(true);
	}
	
	/// <summary>
	/// Removes both the saved login name and the key, so AutoLogin has nothing to use afterwards.
	/// </summary>
	public void ClearRememberMe()
	{
		PlayerPrefs.DeleteKey("txtLogin");
		rememberMeKey = string.Empty;

		PlayerPrefs.DeleteKey("rk");
	}
	
	// Some shorthand functions for checking various conditions about a player's status.
	
	// IsLoggedIn just checks to see if our session ID is set.
	public bool IsLoggedIn()
	{
		if (session_id != string.Empty)
			return true;

		return false;
	}

	/// <summary>
	/// Offline and LAN modes count as upgraded whatever the account flags say.
	/// </summary>
	public bool IsUpgraded()
	{	
		if (isUpdated)
			return true;
		
		if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline)
			return true;

		if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.LAN)
			return true;

		return false;
	}

	/// <summary>
	/// The editor override is checked first, then offline and LAN mode, and last the flag from the
	/// key list.
	/// </summary>
	public bool HasTrio()
	{
		
		if (hasTrioInEditor && dalvevikGlobalVariables.IsUnityEditor())
			return true;
		
		if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline)
			return true;

		if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.LAN)
			return true;
		
		return hasTrio;
	}

	/// <summary>
	/// Gives the platform enum name, replaced by a fixed name when the special device check passes.
	/// </summary>
	private string ClientInfo()
	{
		// Pulls a platform check just to see what we're on.
		string info = Application.platform.ToString();

		if (dalvevikGlobalVariables.IsOUYA())
			info = "OUYA";

		return info;
	}

	/// <summary>
	/// Gives "LAN" or "OFF" for local modes, otherwise the name at currentServer. For example,
	/// currentServer 5 with three names falls back to index 0.
	/// </summary>
	private string ServerCode()
	{
		if (dalvevikNet == null)
			return string.Empty;

		if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.LAN)
			return "LAN";

		if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline)
			return "OFF";

		int index = dalvevikNet.currentServer;
		
		if (index >= dalvevikNetworkController.serverArrayNames.Length) // Out of range, fall back to the first server.
			index = 0;

		return dalvevikNetworkController.serverArrayNames[index];
	}

	// Requests a login from the web service. The response is handled in ParseData.
	public void RequestLogin(string username, string password, bool rememberMe)
	{
		// Clear(false) keeps the remember-me key for now, and autoLogin is reset so that a failure
		// is shown to the user. The reply sets session_id and the account fields in ParseData.
		Clear(false);
		autoLogin = false;
		
		WWWForm wf = new WWWForm();
		wf.AddField("action", "login");
		wf.AddField("email", username.Trim());
		wf.AddField("password", password.Trim());
		wf.AddField("serverCode", ServerCode());
		wf.AddField("version", dalvevikVersion.thisVersion);
		wf.AddField("clientInfo", ClientInfo());
		wf.AddField("systemAbbrev", systemInfo);
		wf.AddField("windowSize", Screen.width.ToString() + "x" + Screen.height.ToString());

		// When remembering, the trimmed name is saved, and an "rk" line in the reply is stored by
		// ParseData.
		if (rememberMe)
		{
			wf.AddField("rememberme", "1");
			PlayerPrefs.SetString("txtLogin", username.Trim());
		}
		else
		{
			// When not remembering, the saved name and key are dropped before the request goes
			// out.
			ClearRememberMe();
		}
		
		StartCoroutine(WebRequest(wf));
	}

	// Requests a user account creation from the web service. The response is handled in ParseData.
	public void RequestSignup(string username, string email, string password, bool rememberMe)
	{
		Clear(false);
		
		WWWForm wf = new WWWForm();
		wf.AddField("action", "signup");
		wf.AddField("username", username.Trim());
		wf.AddField("email", email.Trim());
		wf.AddField("password", password.Trim());
		wf.AddField("serverCode", ServerCode());
		wf.AddField("version", dalvevikVersion.thisVersion);
		wf.AddField("clientInfo", ClientInfo());
		wf.AddField("systemAbbrev", systemInfo);
		wf.AddField("windowSize", Screen.width.ToString() + "x" + Screen.height.ToString());
		
		if (rememberMe)
		{
			wf.AddField("rememberme", "1");
			PlayerPrefs.SetString("txtLogin", username.Trim());
		}
		else
		{
			ClearRememberMe();
		}
		StartCoroutine(WebRequest(wf));
	}

	// Requests a guest login from the web service. The response is handled in ParseData.
	public void RequestGuest()
	{
		// Drops any remember-me key and arms the 15-second timeout that Update checks. It is the
		// only request that arms it.
		Clear(true);
		
		WWWForm wf = new WWWForm();
		wf.AddField("action", "guest");
		wf.AddField("serverCode", ServerCode());
		wf.AddField("clientInfo", ClientInfo());
		wf.AddField("version", dalvevikVersion.thisVersion);
		wf.AddField("systemAbbrev", systemInfo);
		wf.AddField("windowSize", Screen.width.ToString() + "x" + Screen.height.ToString());
		
		timeSinceRequest = 0f;
		pendingRequest = true;
		
		StartCoroutine(WebRequest(wf));
	}

	// Requests a session termination, providing we have a session_id available.
	public void RequestTerminateSession()
	{
		// Only the server is told to end the session. The local session fields stay until Clear or
		// Logout runs.
		if (session_id == string.Empty)
			return;
		
		WWWForm wf = new WWWForm();
		wf.AddField("action", "terminate");
		wf.AddField("session_id", session_id);
		
		StartCoroutine(WebRequest(wf));
	}

	// Adds a chat message to the chat server using a target type and name, as well as the message text.
	public void RequestChatAdd(string targetType, string targetName, string chatMsgID, string text)
	{
		if (session_id == string.Empty)
			return;
		
		WWWForm wf = new WWWForm();
		wf.AddField("action", "chatadd");
		wf.AddField("session_id", session_id);
		wf.AddField("chatMsgID", chatMsgID);
		wf.AddField("targetType", targetType);		
		wf.AddField("targetName", targetName);
		wf.AddField("text", text);
		StartCoroutine(WebRequest(wf));
	}

	// Requests the custom scenario list. Self evident.
	public void RequestCustomScenarioList()
	{
		if (session_id == string.Empty)
			return;
		
		WWWForm wf = new WWWForm();
		wf.AddField("action", "customscenariolist");
		wf.AddField("session_id", session_id);
		StartCoroutine(WebRequest(wf));
	}

	// Requests some given details on a scenario.
	public void RequestCustomScenarioDetails(string customscenarioid)
	{
		// Built-in game types are answered locally with empty details JSON, so no session is
		// needed for them.
		if (dalvevikGlobal.IsBuiltInGameType(customscenarioid))
		{
			string teamName = dalvevikGlobal.Get("teamName");
			dalvevikNet.SetScenarioDetails(customscenarioid, string.Empty, teamName);
			
			return;
		}
		
		if (session_id == string.Empty)
			return;
		
		WWWForm wf = new WWWForm();
		wf.AddField("action", "customscenariodetails");
		wf.AddField("session_id", session_id);
		wf.AddField("customscenarioid", customscenarioid);
		StartCoroutine(WebRequest(wf));
	}

	// Requests a chat list, using the session_id when one is set and the no-session variant otherwise.
	public void RequestChatList()
	{
		// Uses the no-session action name when no session exists. ParseData accepts both names as
		// chat data.
		if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline)
			return;
		
		WWWForm wf = new WWWForm();

		if (session_id == string.Empty)
		{
			wf.AddField("action", "chatListNoSessionv2");
		}
		else
		{
			wf.AddField("action", "chatlistv2");
			wf.AddField("session_id", session_id);
		}
		
		StartCoroutine(WebRequest(wf));
	}

	// Reports a ship launch, along with the scenario and faction it was launched into.
	public void RequestLaunch(string shipName, string shipType, string scenarioName, string factionName)
	{
		if (session_id == string.Empty)
			return;
		
		WWWForm wf = new WWWForm();
		wf.AddField("action", "launch");
		wf.AddField("session_id", session_id);
		wf.AddField("shipName", shipName);
		wf.AddField("shipType", shipType);
		wf.AddField("scenarioName", scenarioName);
		wf.AddField("factionName", factionName);
		StartCoroutine(WebRequest(wf));
	}
	
	// Sends a feedback message to the web service.
	public void RequestFeedback(string message)
	{
		if (session_id == string.Empty)
			return;

		message = message.Trim();

		if (message == string.Empty)
			return;
		
		WWWForm wf = new WWWForm();
		wf.AddField("action", "feedback");
		wf.AddField("session_id", session_id);
		wf.AddField("message", message);
		wf.AddField("serverCode", ServerCode());
		wf.AddField("clientInfo", ClientInfo());
		wf.AddField("version", dalvevikVersion.thisVersion);
		wf.AddField("systemAbbrev", systemInfo);
		wf.AddField("windowSize", Screen.width.ToString() + "x" + Screen.height.ToString());		
		StartCoroutine(WebRequest(wf));
	}

	public void RequestSuccess(string mission)
	{
		if (session_id == string.Empty)
			return;
		
		WWWForm wf = new WWWForm();
		wf.AddField("action", "success");
		wf.AddField("session_id", session_id);
		wf.AddField("mission", mission);
		StartCoroutine(WebRequest(wf));
	}
	
	public void RequestBattle(string ship1, string ship2)
	{
		if (session_id == string.Empty)
			return;
		
		WWWForm wf = new WWWForm();
		wf.AddField("action", "battle");
		wf.AddField("session_id", session_id);
		wf.AddField("ship1", ship1);
		wf.AddField("ship2", ship2);		
		StartCoroutine(WebRequest(wf));
	}

	// This next set are all related to the session and instance server.
	public void RequestPing()
	{
		if (session_id == string.Empty)
			return;
		
		WWWForm wf = new WWWForm();
		wf.AddField("action", "ping");
		wf.AddField("session_id", session_id);
		StartCoroutine(WebRequest(wf));
	}

	public void RequestInstancePing(string instance_id)
	{
		if (session_id == string.Empty)
			return;
		
		if (instance_id == string.Empty)
			return;
		
		WWWForm wf = new WWWForm();
		wf.AddField("action", "instanceping");
		wf.AddField("session_id", session_id);
		wf.AddField("instance_id", instance_id);		
		
		// The captain also reports the ship's name, type and current coordinates.
		if (dalvevikGlobal.Get("consoleName").ToLower() == "captain")
		{
			wf.AddField("shipName", dalvevikGlobal.Get("teamName"));
			wf.AddField("shipType", dalvevikGlobal.Get("shipType"));
			wf.AddField("currentCoords", dalvevikGlobal.currentCoords);
		}
		
		StartCoroutine(WebRequest(wf));
	}

	public void RequestInstanceAdd(string instance_id, string gameType)
	{
		if (session_id == string.Empty)
			return;
		
		if (instance_id == string.Empty)
			return;
		
		WWWForm wf = new WWWForm();
		wf.AddField("action", "instanceadd");
		wf.AddField("session_id", session_id);
		wf.AddField("instance_id", instance_id);
		wf.AddField("gameType", gameType);
		wf.AddField("userName", userName);
		StartCoroutine(WebRequest(wf));
	}

	public void RequestInstanceSetNVP(string instance_id, string key, string val)
	{
		if (session_id == string.Empty)
			return;
		
		if (instance_id == string.Empty)
			return;
		
		WWWForm wf = new WWWForm();
		wf.AddField("action", "instancesetnvp");
		wf.AddField("session_id", session_id);
		wf.AddField("instance_id", instance_id);
		wf.AddField("name", key);
		wf.AddField("value", val);
		StartCoroutine(WebRequest(wf));
	}

	public void RequestInstanceList()
	{
		if (session_id == string.Empty)
			return;
		
		WWWForm wf = new WWWForm();
		wf.AddField("action", "instancelist");
		wf.AddField("session_id", session_id);
		StartCoroutine(WebRequest(wf));
	}
	
	public void RequestInstanceObjectUpdate(string instance_id, string object_id, float health, int state)
	{
		if (session_id == string.Empty)
			return;
		
		WWWForm wf = new WWWForm();
		wf.AddField("action", "instanceobjectupdate");
		wf.AddField("session_id", session_id);
		wf.AddField("instance_id", instance_id);		
		wf.AddField("object_id", object_id);
		wf.AddField("health", health.ToString());
		wf.AddField("state", state.ToString());
		StartCoroutine(WebRequest(wf));
	}

	
	// The Web Request coroutine. Posts the form to the web service and hands the response to ParseData.
	private IEnumerator WebRequest(WWWForm wf)
	{
		// In offline and LAN modes the coroutine ends without sending anything, so ParseData never
		// runs for these requests.
		if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Offline)
		{
			yield break;
		}

		if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.LAN)
		{
			yield break;
		}
		
		WWW www = new WWW(webServiceURL, wf);
		// Waits for the download to finish, then clears the guest timer so that Update's timeout
		// does not fire for this request.
		yield return www;
		pendingRequest = false;
		timeSinceRequest = 0f;
		bool hasError = false;
		
		// A null or empty error string counts as success.
		if (www.error != null && www.error != string.Empty)
		{
			hasError = true;
		}
		
		if (hasError && !ignoreError)
		{
			bool showError = true;
			
			// Timeout and resolve-host errors stay quiet during the warning window and in the
			// editor. Other errors are shown every time.
			if (www.error.Contains("timed out") || www.error.Contains("resolve host"))
			{
				if (timedOutWarning > 0f)
					showError = false;
				
				if (dalvevikGlobalVariables.IsUnityEditor())
					showError = false;
			}
			
			if (showError)
			{
				Debug.Log("dalvevikGameService: " + www.error);
				errorPending = "Error connecting to Quintet server.\nIf you do not have Internet available,\nuse offline or LAN mode.";
				// Starts the 600-second window. Timeout errors in the next ten minutes neither
				// overwrite errorPending nor log.
				timedOutWarning = timedOutWarningMax;
			}
		}
		else
		{
			string data = www.text;			
			ParseData(data);
		}
		
		// Clears the one-shot suppression so that only this one reply was affected.
		ignoreError = false;
	}

	public void WebAPILogin(string username, string password, string console)
	{
		webAPILoginSuccessful = false;
		// The password is hashed with CalculateMD5Hash and the username is escaped for the query.
		// The empty ship name skips WebAPI's team-captain check.
		string md5password = dalvevikGlobalVariables.CalculateMD5Hash(password);
		
		if (username == string.Empty)
			return;
		
		if (password == string.Empty)
			return;
		
		WebAPI("Login", string.Empty, null, "&Username=" + System.Uri.EscapeDataString(username) + "&password=" + md5password + "&station=" + console + "&version=" + dalvevikVersion.thisVersion);
	}

	public void WebAPIQLogin(string teamName, string console)
	{
		webAPILoginSuccessful = false;
		// Reuses email, userName, qhash and uid from the game-service login. The team name goes in
		// as the ship name, so a "&Name=" part is added.
		WebAPI("Login", teamName, null, "&email=" + System.Uri.EscapeDataString(email) + "&username=" + System.Uri.EscapeDataString(userName) + "&q=" + qhash + "&uid=" + uid + "&station=" + console + "&version=" + dalvevikVersion.thisVersion);
	}
	
	/// <summary>
	/// Maps msg to an event name and returns for any msg that does not map. A non-null source
	/// interface must carry the LocalPlayer tag. For example, "a|b…" becomes ShipStat, and "a|d…"
	/// becomes ShipDeath.
	/// </summary>
	public void WebAPI(string msg, string shipName, dalvevikInterface sourceInterface, string extraParams)
	{
		if (webAPI == string.Empty)
			return;

		if (sourceInterface != null)
		{
			if (sourceInterface.tag != "LocalPlayer")
				return;
		}

		string eventText = string.Empty;
		
		if (msg == "launch")
			eventText = "NewShip";

		if (msg == "timestart")
			eventText = "timestart";
		
		if (msg == "timeend")
			eventText = "timeend";
		
		if (msg.StartsWith("a|d") || msg.StartsWith("a|i") || msg.StartsWith("a|a|a"))
			eventText = "ShipDeath";
		
		if (msg.StartsWith("a|b"))
			eventText = "ShipStat";
		
		if (msg == "SectorInformation")
			eventText = "SectorInformation";
		
		if (msg == "ShipKill")
			eventText = "ShipKill";

		if (msg == "Login")
			eventText = "Login";

		if (msg == "WarpArrive")
			eventText = "WarpArrive";

		if (msg == "EscapePod")
			eventText = "EscapePod";

		// A WarpJump with no extra parameters is not sent.
		if (msg == "WarpJump")
		{
			eventText = "WarpJump";
			
			if (extraParams == string.Empty)
			{
				return;
			}
		}
		
		if (eventText == string.Empty)
			return;

		string stringWorker = webAPI;
		string target = string.Empty;
		target += "&message=" + eventText;
		target += "&networkSystem=" + dalvevikNet.networkSystem.ToString();
		
		// Spaces and "%20" both become "+", so "Red Fox" is sent as "Red+Fox".
		if (shipName != string.Empty)
		{
			target += "&Name=" + shipName.Replace(" ", "+").Replace("%20", "+");	
		}
		
		if (extraParams != string.Empty)
			target += extraParams;
		
		// For the other events, the call is dropped unless the named ship's team exists and the
		// local player is its captain.
		if (eventText != "SectorInformation" && eventText != "Login" && eventText != "EscapePod")
		{
			dalvevikTeam team = dalvevikNet.FindTeam(shipName);

			if (team == null)
				return;

			if (team.captain != dalvevikNetworkController.GetPlayerName())
				return;
		}
		
		// The whole query is encrypted with webAPIKey and sent as one parameter after the base
		// URL.
		string encryptedRequest = dalvevikGlobalVariables.CFMXEncrypt(target, webAPIKey);
		stringWorker += "&Taggert=" + encryptedRequest;
		
		StartCoroutine(WebAPIRequest(stringWorker, eventText, sourceInterface));
	}
	
	private IEnumerator WebAPIRequest(string URL, string command, dalvevikInterface sourceInterface)
	{
		if (URL == string.Empty)
			yield break;
		
		// Editor-only checks that flag characters the URL should not contain.
		if (dalvevikGlobalVariables.IsUnityEditor())
		{
			Debug.Log("WebAPI: " + URL);
			
			if (URL.Contains(" "))
			{
				Debug.LogError("URL Has Space");
			}
			
			if (URL.Contains("%20"))
			{
				Debug.LogError("URL Has %20");
			}
		}
		
		WWW www = new WWW(URL);
		yield return www;
		
		bool hasError = false;
		
		if (www.error != null && www.error != string.Empty)
		{
			hasError = true;
		}
		
		if (hasError)
		{
			// Errors are reported in chat only to SYSOP accounts. Other players see nothing.
			if (isSYSOP)
				chat.AddErrorMessage("WebAPI Error: " + www.error);
			
			if (command == "NewShip")
			{
				yield break;
			}
		}
		else
		{
			// Replies to NewShip and ShipStat are ignored. A Login reply that is a JSON object
			// loads the home map and sets webAPILoginSuccessful, while any other Login text
			// becomes errorPending.
			if (!string.IsNullOrEmpty(www.text))
			{
				if (isSYSOP)
					chat.AddLogMessage("Processing WebAPI Response (" + command + "): " + www.text.Length + " bytes");
				
				if (command == "NewShip")
				{
					yield break;
				}
				
				if (command == "ShipStat")
				{
					yield break;
				}
				
				if (command == "Login")
				{
					string loginResponse = www.text.Trim();
					
					if (loginResponse.StartsWith("{"))
					{
						UpdateMapData(loginResponse, true);
						webAPILoginSuccessful = true;
					}
					else
					{
						errorPending = loginResponse;
					}
				}
				else
				{					
					if (command == "SectorInformation")
					{
						chat.AddLogMessage("Received Sector Information");

						if (URL.Contains("&Name="))
						{
							chat.AddLogMessage("Ship Start info");
							UpdateMapData(www.text, true);
						}
						else
						{
							chat.AddLogMessage("Sector Info");							
							UpdateMapData(www.text, false);
						}
					}
					else
					{						
						// Replies to every remaining event are run as event scripts against the
						// source interface.
						StartCoroutine(actionController.ParseEventScript(null, null, www.text, sourceInterface, null));
					}
				}
			}
		}
	}

	/// <summary>
	/// Expects an object whose "customgames" array holds game types. With shipHomeInfo, each known
	/// game's whole map is replaced and marked homeLoaded. Otherwise only its locations are merged
	/// and its custom JSON is stored as pending. A missing key or a bad entry throws and ends in
	/// the catch below.
	/// </summary>
	private void UpdateMapData(string webAPIResponse, bool shipHomeInfo)
	{
		try
		{
			if (dalvevikGlobalVariables.IsUnityEditor())
			{
				Debug.Log(webAPIResponse);
			}

			Dictionary<string, object> fullObject = Json.Deserialize(webAPIResponse) as Dictionary<string, object>;
			
			if (fullObject == null)
			{
				chat.AddLogMessage("Dict is null");
				return;
			}
			
			List<object> customGames = fullObject["customgames"] as List<object>;
			
			for (int i = 0; i < customGames.Count; i++)
			{				
				dalvevikGameType type = new dalvevikGameType(customGames[i] as Dictionary<string, object>);
				// The local ship globals are overwritten for each entry, so the last entry's
				// values stay.
				dalvevikGlobal.localShipResource = type.localShipResource;
				dalvevikGlobal.localShipName = type.localShipName;
				dalvevikGlobal.localShipLayout = type.localShipLayout;
				
				dalvevikGameType gameType = dalvevikGlobal.GetGameType(type.id);
				
				if (gameType == null)
				{
					chat.AddLogMessage("Could not find game id '" + type.id + "'");
				}
				else
					if (shipHomeInfo)
				{
					chat.AddLogMessage("Updating Map." + type.id);
					gameType.map = type.map;
					gameType.map.homeLoaded = true;
				}
				else
				{
					chat.AddLogMessage("Received location data." + type.id);
					
					Dictionary<string, dalvevikLocation> locationDictionary = type.map.GetLocationDictionary();
					gameType.pendingCustomJSON = type.customJSON;
					gameType.map.UpdateLocations(locationDictionary);
				}
			}
		}
		catch
		{
			chat.AddErrorMessage("Error Loading CustomGame File '" + name + "'");
		}
	}

	// Processes a message to the event system. These usually come in from dalvevikAction whenever a timer is fired off that has action to...well, act.
	public void SendToEventSystem(dalvevikInterface iface, string msg)
	{
		// A message from an interface is dropped if the interface is not tagged LocalPlayer, in
		// Internet mode, or, in other modes, without sendAllMessages. A message from an interface
		// is wrapped as "interface|type|resource|name|msg", for example
		// "interface|LocalPlayer|Cruiser|Red Fox|launch". A message without an interface passes
		// through unchanged.
		if (eventSystemEnabled <= 0)
			return;
		
		if (string.IsNullOrEmpty(msg))
			return;
		
		string message = msg;
		
		if (iface != null)
		{
			string type = iface.tag;
			string name = iface.ObjectID();
			string resource = iface.originalResourceName;
			
			if (type != "LocalPlayer")
			{
				if (dalvevikNet.networkSystem == dalvevikNetworkController.NetworkSystem.Internet)
					return;
				
				if (!sendAllMessages)
					return;
			}
			
			message = "interface|" + type + "|" + resource + "|" + name + "|" + msg;
		}

		// The local event document is processed first. The message then goes to the UDP server
		// whether or not a document is loaded.
		if (eventDoc != null)
		{
			EventSystemProcessor(message);
		}
		
		SendToUDPServer(message);
	}

	/// <summary>
	/// Input that ParseInput rejects is ignored. An "action" key runs the named action directly.
	/// Any other key is tested against every trigger, and each matching trigger's action gets its
	/// own handler.
	/// </summary>
	private void EventSystemProcessor(string s)
	{
		string key = string.Empty;
		string client = string.Empty;
		string text = string.Empty;
		
		if (!dalvevikEventServer.dalvevikEventDocument.ParseInput(s, out key, out client, out text))
			return;
		
		if (key == "action")
		{
			dalvevikEventServer.dalvevikEventAction action = eventDoc.GetAction(client);
			
			if (action == null)
				return;
			
			dalvevikEventServer.dalvevikEventSystemHandler handler = new dalvevikEventServer.dalvevikEventSystemHandler(eventDoc, action);
			return;
		}
		
		foreach (dalvevikEventServer.dalvevikEventTrigger trigger in eventDoc.triggerList.Values)
		{
			if (!trigger.Evaluate(client, text))
				continue;
			
			dalvevikEventServer.dalvevikEventAction action = eventDoc.GetAction(trigger.action);
			
			if (action == null)
				continue;
			
			dalvevikEventServer.dalvevikEventSystemHandler handler = new dalvevikEventServer.dalvevikEventSystemHandler(eventDoc, action);
		}
	}
	
	// Sends a message to the UDP server.
	private void SendToUDPServer(string msg)
	{		
		// The socket is set up lazily on the first send after the address changes or a setup
		// fails.
		if (EventServerAddress == string.Empty)
			return;
		
		if (!UDPSetup)
		{
			Debug.Log("Setting up UDP Server");
			SetupUDPServer();
		}
		
		if (udpSocket == null)
			return;
		
		// ASCII encoding turns any character outside ASCII into '?'.
		byte[] sendData = System.Text.Encoding.ASCII.GetBytes(msg);
		
		// The send is put off by one frame through the coroutine, and socket exceptions there are
		// swallowed.
		StartCoroutine(SocketSendTo(udpSocket, sendData, ep));
	}
	
	// Builds an event system message from the local player's ship name and type stored in the globals.
	public string BuildFromGlobals(string msg)
	{
		// Produces the same wrapped format as SendToEventSystem, with the ship name and type taken
		// from the globals.
		string type = "LocalPlayer";
		string name = dalvevikGlobal.Get("teamName");
		string resource = dalvevikGlobal.Get("shipType");
		
		return "interface|" + type + "|" + resource + "|" + name + "|" + msg;
	}

	private IEnumerator SocketSendTo(Socket sock, byte[] data, EndPoint ep)
	{
		yield return null;
		
		try
		{
			sock.SendTo(data, ep);
		}
		catch
		{
		}
	}
	
	// Sets the time left until the next instance ping.
	public void InstancePingTimeSet(float time)
	{
		pingInstanceTimeLeft = time;
	}
	
	// Makes the instance ping happen on the next update, unless one was sent recently and it is not forced.
	public void InstancePing(bool force)
	{
		// With a 30-second period, more than 25 seconds left means a ping went out less than 5
		// seconds ago. For example, 27 seconds left skips the call unless it is forced. Zero makes
		// the next Update send the ping.
		if (pingInstanceTimeLeft > 25f && !force)
			return;
		
		pingInstanceTimeLeft = 0f;
	}

	// Check once per frame for timeouts, as well as to see if it's time to ping the server.
	void Update ()
	{
		// Counts down the window in which connection errors are not shown.
		if (timedOutWarning > 0f)
			timedOutWarning = Mathf.Clamp(timedOutWarning - Time.deltaTime, 0f, timedOutWarningMax);
		
		if (pendingRequest)
		{
			timeSinceRequest += Time.deltaTime;
			
			// After 15 seconds without a guest reply, the error is shown and ignoreError is set,
			// so the late reply's own error is not shown again.
			if (timeSinceRequest > 15f)
			{
				errorPending = "Error connecting to Quintet server.\nIf you do not have Internet available,\nuse offline or LAN mode.";
				ignoreError = true;
				pendingRequest = false;
				timeSinceRequest = 0f;
			}
		}

		// Pings the server every pingServerTime seconds.
		pingServerTimeLeft = Mathf.Clamp(pingServerTimeLeft - Time.deltaTime, 0f, pingServerTime);
		
		// Resets to 120 seconds before pinging, so a ping that returns early for want of a session
		// waits a full period before the next try.
		if (pingServerTimeLeft == 0f)
		{
			pingServerTimeLeft = pingServerTime;
			
			if (session_id != string.Empty)
			{
				if (isGuest || IsLoggedIn())
				{
					RequestPing();
				}
			}
		}
		
		// Also, we ping our instance on a timer, and a manual invoke.
		pingInstanceTimeLeft = Mathf.Clamp(pingInstanceTimeLeft - Time.deltaTime, 0f, pingInstanceTime);
		
		// Resets to 30 seconds and pings the current instance, if there is one.
		if (pingInstanceTimeLeft == 0f)
		{
			pingInstanceTimeLeft = pingInstanceTime;
			
			if (dalvevikGlobal.currentInstance != string.Empty)
			{
				if (isGuest || IsLoggedIn())
				{
					RequestInstancePing(dalvevikGlobal.currentInstance);
				}
			}
		}
	}

	// Looks up the name of a custom scenario with a given ID.
	public string FindCustomScenarioByID(string id)
	{
		// A linear scan by id that gives an empty string when the list is missing or empty or has
		// no match.
		if (customScenarios == null)
			return string.Empty;
		
		if (customScenarios.Count <= 0)
			return string.Empty;
		
		for (int i = 0; i < customScenarios.Count; i++)
		{
			Dictionary<string, object> scenario = customScenarios[i] as Dictionary<string, object>;
			
			string thisID = dalvevikGameType.GetString(scenario, "id");
			
			if (thisID == id)
				return dalvevikGameType.GetString(scenario, "name");
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Adds the details or overwrites them, so a repeated id keeps only the newest details.
	/// </summary>
	public void SetDetails(string id, string details)
	{
		if (customScenarioFileData.ContainsKey(id))
		{
			customScenarioFileData[id] = details;
		}
		else
		{
			customScenarioFileData.Add(id, details);
		}
	}

	// Parses the JSON response (action, status and data). Most data comes in LINE BY LINE, in an ID | Value system separated by a "vertical pipe ( | )".
	private void ParseData(string jsonString)
	{
		// Expects a JSON object with string fields "action", "status" and "data". A missing field
		// throws out of this method.
		if (jsonString == string.Empty)
			return;
		
		Dictionary<string, object> rawData = Json.Deserialize(jsonString) as Dictionary<string, object>;
		
		if (rawData == null)
			return;
		
		string action = (string)rawData["action"];
		string statusCode = (string)rawData["status"];
		string data = (string)rawData["data"];
		
		// On a failed status, "Session Invalid." logs out unless the game is quitting. A failed
		// login with a saved key forgets that key. Every other failure, including a failed login
		// the user started, sets errorPending to the status text.
		if (statusCode != "OK")
		{
			if (statusCode.StartsWith("Session Invalid.") && !options.isQuiting)
			{
				Logout();
			}
			
			if (action == "login")
			{
				if (rememberMeKey != string.Empty || GetRememberMeKey() != string.Empty)
				{
					ClearRememberMe();
					
					// A failed auto login only forgets the key; a login the user makes shows its error.
					if (autoLogin)
						return;
				}
			}
			
			errorPending = statusCode;
			
			return;
		}
		
		// An OK reply with empty data changes nothing.
		if (data == string.Empty)
			return;
		
		// The raw chat data is stored as it arrived, for both chat readers.
		if (action == "chatlist" || action == "chatlistv2" || action == "chatadd" || action == "chatListNoSession" || action == "chatListNoSessionv2")
		{
			userSessionList = chatData = data;
			return;
		}

		// The data must be a JSON array. A different shape makes customScenarios null, which
		// FindCustomScenarioByID handles.
		if (action == "customscenariolist")
		{
			customScenarioData = data;
			
			if (customScenarioData != null)
			{
				customScenarios = new List<object>();
				
				try
				{
					customScenarios = Json.Deserialize(data) as List<object>;
				}
				catch
				{
				}
			}
			
			return;
		}

		// The id comes from the details JSON itself. The details are passed to the network
		// controller and cached through SetDetails.
		if (action == "customscenariodetails")
		{
			try
			{
				string jsonBlockDetails = data;
				
				Dictionary<string, object> dict = Json.Deserialize(jsonBlockDetails) as Dictionary<string, object>;
				string id = dalvevikGameType.GetString(dict, "id");
				string teamName = dalvevikGlobal.Get("teamName");
				
				dalvevikNet.SetScenarioDetails(id, jsonBlockDetails, teamName);				
				SetDetails(id, jsonBlockDetails);
			}
			catch
			{
				Debug.LogError("Error Loading Scenario Data");
			}
			
			return;
		}
		
		if (action == "login")
		{
			if (statusCode.StartsWith("Password can not"))
			{
				ClearRememberMe();
			}
			
			if (statusCode.StartsWith("Password is incorrect"))
			{
				ClearRememberMe();
			}
		}
		
		// A successful guest reply sets the guest flag, and its key|value lines are then read
		// below like any other reply.
		if (action == "guest")
		{
			isGuest = true;
		}
		
		// The text before the first "[[[" is skipped. "x[[[A[[[B" yields the two instances A and
		// B.
		if (action == "instancelist")
		{
			instanceList = new Dictionary<string, dalvevikInstance>();
			string[] instanceLines = data.Split(new string[]{"[[["}, System.StringSplitOptions.None);
			
			for (int i = 1; i < instanceLines.Length; i++)
			{
				UpdateInstance(instanceLines[i]);
			}
			return;
		}

		// Each line is "key|value" and is matched on its first field. Unknown keys are ignored.
		string[] lines = data.Split(new char[]{'\n'});
		// Run through the key|value return system in its entirety.
		foreach(string curr in lines)
		{
			string[] bits = curr.Split(new char[]{'|'});
			
			string nonceChecker = bits[0];
			
			if (nonceChecker == "session_id") {session_id = bits[1];}
			else if (nonceChecker == "username") {userName = bits[1]; if (userName != string.Empty) {dalvevikNet.SetPlayerName(userName);}}
			else if (nonceChecker == "q") {qhash = bits[1];}
			else if (nonceChecker == "uid") {uid = bits[1];}
			else if (nonceChecker == "email") {email = bits[1];}
			else if (nonceChecker == "factionInitials") {factionInitials = bits[1];}
			else if (nonceChecker == "rankInitials") {rankInitials = bits[1];}
			else if (nonceChecker == "instance")
			{
				UpdateInstance(curr);
			}
			else if (nonceChecker == "instanceobject")
			{
				UpdateInstanceObject(curr);
			}
			else if (nonceChecker == "keylist")
			{
				// Matching ignores case, but the entries keep their original case.
				// "keylist|Upgraded|beta" sets isUpdated and betaAccess and gives
				// "Upgraded|beta|". These flags are only ever turned on here, and only Clear
				// resets them.
				keylist = string.Empty;
				
				if (bits.Length > 1)
				{
					for (int i = 1; i < bits.Length; i++)
					{
						string worker = bits[i].ToLower();
						
						if (worker == "upgraded" || worker == "superadmin")
							isUpdated = true;
						
						if (worker == "superadmin")
						{
							hasTrio = true;
							isUpdated = true;
							betaAccess = true;
							isSYSOP = true;
						}
						
						if (worker == "beta")
							betaAccess = true;
						
						if (worker == "ks3" || worker == "ks4" || worker == "ks4" || worker == "ks5" || worker == "ks6")
							hasTrio = true;
						
						if (worker == "trio")
							hasTrio = true;
						
						if (worker == "sysop")
							isSYSOP = true;
						
						keylist = keylist + bits[i] + "|";
					}
				}
			}
			else if (nonceChecker == "rk")
			{
				// Saved to PlayerPrefs so that AutoLogin can use the key on a later run.
				rememberMeKey = bits[1];
				PlayerPrefs.SetString("rk", rememberMeKey);
			}
		}
	}

	/// <summary>
	/// Gives null for an empty or unknown id.
	/// </summary>
	public dalvevikInstance FindInstance(string instance_id)
	{
		if (instance_id == string.Empty)
			return null;
		
		if (!instanceList.ContainsKey(instance_id))
			return null;
		
		return instanceList[instance_id];
	}

	/// <summary>
	/// The text before the first "instanceobject|" describes the instance, and each later piece is
	/// one object. The instance is replaced, so objects from a previous update are dropped before
	/// the new ones are added.
	/// </summary>
	private void UpdateInstance(string s)
	{
		string[] objectList = s.Split(new string[]{"instanceobject|"}, System.StringSplitOptions.None);
		dalvevikInstance instance = new dalvevikInstance();
		instance.ParseData(objectList[0]);
		
		if (instanceList.ContainsKey(instance.instance_id))
		{
			instanceList[instance.instance_id] = instance;
		}
		else
		{
			instanceList.Add(instance.instance_id, instance);
		}
		
		for (int i = 1; i < objectList.Length; i++)
		{
			UpdateInstanceObject(objectList[i]);
		}
	}
	
	/// <summary>
	/// Objects whose instance is unknown are dropped, so an instance must arrive before its
	/// objects. An object with an existing id replaces the old one.
	/// </summary>
	private void UpdateInstanceObject(string s)
	{
		string instance_id = string.Empty;
		dalvevikInstanceObject instanceObject = new dalvevikInstanceObject();
		
		instanceObject.ParseData(s, out instance_id);
		
		if (instance_id == string.Empty)
			return;
		
		if (!instanceList.ContainsKey(instance_id))
			return;
		
		if (!instanceList[instance_id].objectList.ContainsKey(instanceObject.object_id))
		{
			instanceList[instance_id].objectList.Add(instanceObject.object_id, instanceObject);
		}
		else
		{
			instanceList[instance_id].objectList[instanceObject.object_id] = instanceObject;
		}
	}
	
	/// <summary>
	/// The checks run in a fixed order and the first match wins. A platform that passes none of
	/// them gets "U".
	/// </summary>
	public string GetSystemAbbrev()
	{
		string systemInfo = string.Empty;
		
		if (dalvevikGlobalVariables.IsMac())
			systemInfo += "M";
		else
			if (dalvevikGlobalVariables.IsPC())
				systemInfo += "P";
		else
			if (dalvevikGlobalVariables.IsLinux())
				systemInfo += "L";
		else
			if (dalvevikGlobalVariables.IsWebPlayer())
				systemInfo += "W";
		else
			if (dalvevikGlobalVariables.IsIOS())
				systemInfo += "I";
		else
			if (dalvevikGlobalVariables.IsOUYA())
				systemInfo += "O";
		else
			if (dalvevikGlobalVariables.IsAndroid())
				systemInfo += "A";
		else
			systemInfo += "U";
		
		return systemInfo;
	}

	public void LoadGMScript(string URL)
	{
		chat.AddLogMessage("Fetching GM script '" + URL + "'.");
		StartCoroutine(GMWeb(URL, "LoadGMScript"));
	}
	
	/// <summary>
	/// Downloads the URL and runs the handler named by what. Download errors are shown only to
	/// SYSOP accounts, and no handler runs.
	/// </summary>
	private IEnumerator GMWeb(string URL, string what)
	{
		if (URL == string.Empty)
			yield break;
		
		WWW www = new WWW(URL);
		yield return www;
		
		bool hasError = false;
		
		if (www.error != null && www.error != string.Empty)
		{
			hasError = true;
		}
		
		if (hasError)
		{
			if (isSYSOP)
				chat.AddErrorMessage(www.error);
			
			yield break;
		}
		
		if (dalvevikGlobalVariables.IsUnityEditor())
		{
			Debug.Log(what + "\n" + www.text);
		}
		
		if (what == "LoadGMScript")
		{
			HandleLoadGMScript(www.text);
		}
		
		if (what == "LoadEventScript")
		{
			HandleLoadEventScript(URL, www.text, false);
		}
		
		if (what == "LoadAndExecute")
		{
			HandleLoadEventScript(URL, www.text, true);
		}
		
		if (what == "LoadCustomGame")
		{
			HandleLoadCustomGame(URL, www.text);
		}

		if (what == "LoadHTML")
		{
			// The skin is saved to PlayerPrefs and enabled, so it persists across runs, and the UI
			// is then rebuilt.
			PlayerPrefs.SetString("uiHTML", www.text.Trim());
			PlayerPrefs.SetInt("uiSkinningEnabled", 1);
			uiBuilder.Initialize();
		}

		if (what == "LoadCSS")
		{
			PlayerPrefs.SetString("uiCSS", www.text.Trim());
			PlayerPrefs.SetInt("uiSkinningEnabled", 1);
			uiBuilder.Initialize();
		}

		if (what == "LoadScoreHTML")
		{
			dalvevikGlobal.customScoreHTML = www.text.Trim();
		}

		if (what == "LoadScoreCSS")
		{
			dalvevikGlobal.customScoreCSS = www.text.Trim();
		}
	}

	public void ResetScripts()
	{
		if (scriptList == null)
			return;

		foreach (dalvevikEventScript script in scriptList.Values)
		{
			script.Reset();
		}
	}
	
	private void HandleLoadEventScript(string originalURL, string data, bool autoExecDotBat)
	{
		int slashLocation = originalURL.LastIndexOf("/");
		
		if (slashLocation <= 0)
			return;
		
		string scriptName = originalURL.Substring(slashLocation);
		scriptName = CleanScriptName(scriptName);
		
		if (autoExecDotBat)
		{
			dalvevikInterface iface = null;
			
			ShipConsole shipConsole = ShipConsole.GetSceneShipConsole();
			iface = shipConsole.GetTargetInterface();
			
			StartCoroutine(actionController.ParseEventScript(null, null, data, iface, null));
			
			return;
		}
		
		if (scriptList.ContainsKey(scriptName))
		{
			chat.AddLogMessage("Script '" + scriptName + "' already loaded.");
			return;
		}
		
		chat.AddLogMessage("Adding Script '" + scriptName + "'");
		dalvevikEventScript script = new dalvevikEventScript(scriptName, data);
		scriptList.Add(scriptName, script);
	}

	/// <summary>
	/// Replaced by each custom game load, so only the latest file's game types are kept.
	/// </summary>
	public List<dalvevikGameType> customList;
	
	private void HandleLoadCustomGame(string originalURL, string data)
	{
		int slashLocation = originalURL.LastIndexOf("/");
		
		if (slashLocation <= 0)
			return;
		
		string scriptName = originalURL.Substring(slashLocation);
		scriptName = CleanScriptName(scriptName);
		
		customList = new List<dalvevikGameType>();
		
		Debug.Log("Parsing File: " + scriptName);
		
		try
		{
			Dictionary<string, object> fullObject = Json.Deserialize(data) as Dictionary<string, object>;

			// On a null object only a log line is written. The indexing on the next line then
			// throws, and the catch reports it.
			if (fullObject == null)
				Debug.Log("Dict is null");

			List<object> customGames = fullObject["customgames"] as List<object>;

			for (int i = 0; i < customGames.Count; i++)
			{
				dalvevikGameType type = new dalvevikGameType(customGames[i] as Dictionary<string, object>);
				customList.Add(type);
				chat.AddLogMessage("Added Custom Game: " + type.gameName);
			}
		}
		catch
		{
			chat.AddErrorMessage("Error Loading CustomGame File '" + scriptName + "'");
		}
	}

	/// <summary>
	/// Removes every slash and every listed extension anywhere in the name, so "/a.txt.csv" becomes
	/// "a".
	/// </summary>
	private string CleanScriptName(string name)
	{
		return name.Replace("/", string.Empty).Replace(".txt", string.Empty).Replace(".csv", string.Empty).Replace(".mission", string.Empty).Replace(".script", string.Empty);
	}

	public void LoadEventScript(string URL)
	{
		chat.AddLogMessage("Fetching event script '" + URL + "'.");
		StartCoroutine(GMWeb(URL, "LoadEventScript"));
	}

	public void LoadCustomGame(string URL)
	{
		chat.AddLogMessage("Fetching custom game '" + URL + "'.");
		StartCoroutine(GMWeb(URL, "LoadCustomGame"));
	}

	public void LoadHTML(string URL)
	{
		chat.AddLogMessage("Fetching custom HTML '" + URL + "'.");
		StartCoroutine(GMWeb(URL, "LoadHTML"));
	}

	public void LoadCSS(string URL)
	{
		chat.AddLogMessage("Fetching custom CSS '" + URL + "'.");
		StartCoroutine(GMWeb(URL, "LoadCSS"));
	}

	public void LoadScoreHTML(string URL)
	{
		chat.AddLogMessage("Fetching custom score HTML '" + URL + "'.");
		StartCoroutine(GMWeb(URL, "LoadScoreHTML"));
	}

	public void LoadScoreCSS(string URL)
	{
		chat.AddLogMessage("Fetching custom score CSS '" + URL + "'.");
		StartCoroutine(GMWeb(URL, "LoadScoreCSS"));
	}

	public void LoadAndExecute(string URL)
	{
		chat.AddLogMessage("Fetching script '" + URL + "'.");
		StartCoroutine(GMWeb(URL, "LoadAndExecute"));
	}
	
	/// <summary>
	/// Empties scriptList before the listed scripts are fetched again, so earlier scripts are lost.
	/// Each "key|value" line is trimmed, and any text after a second pipe is ignored. The fetches
	/// it starts finish asynchronously and in no fixed order.
	/// </summary>
	private void HandleLoadGMScript(string data)
	{
		scriptList = new Dictionary<string, dalvevikEventScript>();
		
		string[] allLines = data.Trim().Split(new char[]{'\n'});
		
		if (allLines == null)
			return;
		
		foreach(string currLine in allLines)
		{
			string[] bits = currLine.Split(new char[]{'|'});
			
			if (bits.Length < 2)
				continue;
			
			string key = bits[0].Trim();
			string data2 = bits[1].Trim();
			
			if (key == "script")
			{
				string val = data2;
				
				LoadEventScript(val);
			}
			
			else if (key == "udpserver" || key == "eventserver" || key == "actionserver")
			{
				// Clearing UDPSetup makes the next send resolve the new address and create a new
				// socket.
				EventServerAddress = data2;
				UDPSetup = false;
			}						
			else if (key == "webapi")
			{
				webAPI = data2;
			}
			
			else if (key == "customgame")
			{
				string val = data2;
				LoadCustomGame(val);
			}

			else if (key == "loadhtml")
			{
				string val = data2;
				
				LoadHTML(val);
			}

			else if (key == "loadcss")
			{
				string val = data2;
				
				LoadCSS(val);
			}

			else if (key == "loadscorehtml")
			{
				string val = data2;
				
				LoadScoreHTML(val);
			}

			else if (key == "loadscorecss")
			{
				string val = data2;
				
				LoadScoreCSS(val);
			}
		}
	}
}
