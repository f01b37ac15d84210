using UnityEngine;
using PowerUI;
using System.Collections.Generic;
using System.Text;

// This class is the new UI system being used by Ship Bridge Simulator.  It uses the Unity Power UI
// assets which uses Html/Css for it's layout.  This code is tricky because we're going from Unity
// UI to Html/Css.  Html/Css does not have Rect() statements, has no IMGUI system at all and the the
// only way to change things are for the most part via strings.
public class dalvevikUIBuilder : MonoBehaviour {

	public enum FunctionType {
		Default, Weapon, NotUsed, Yellow, Red}

	;

	// How often the document is updated per second
	private const int UPDATE_RATE = 30;

	// Some global components
	private dalvevikGlobalVariables dalvevikGlobal;
	private dalvevikOptions options;
	private dalvevikChat chat;
	private UIHelper dalvevikUIHelper;
	private dalvevikNetworkController dalvevikNet;
	private dalvevikSceneController sceneController;

	private bool initialized;

	// StringBuilder for some improved performance
	private StringBuilder sb;

	// Our console is where all the function for a given console is kept
	private PowerUI.Element divConsole;

	// Labels are "floating" overlayed 3d text blocks
	private PowerUI.Element divLabels;

	// Our UI is broken down into parts..
	public PowerUI.Element divShipName;
	public PowerUI.Element divConsoleName;
	public PowerUI.Element divStats;
	public PowerUI.Element divStatsContainer;
	public PowerUI.Element divStatsBackground;
	public PowerUI.Element divScenarioInfo;
	public PowerUI.Element divLogContainer;

	public PowerUI.Element consoleTargets;
	public PowerUI.Element consoleTargetsHeading;
	public PowerUI.Element consoleTargetsConsoles;
	public PowerUI.Element consoleTargetsTargets;

	public PowerUI.Element consoleIDContainer;

	public PowerUI.Element consoleSwitchContainer;
	public PowerUI.Element consoleSwitchNames;
	public PowerUI.Element consoleSwitchPlayers;
	public PowerUI.Element consoleSwitchSwitches;
	public PowerUI.Element consoleSwitchEjects;

	public PowerUI.Element targetContainer;
	public PowerUI.Element targetInfoContainer;
	public PowerUI.Element targetInfo;
	public PowerUI.Element targetInfoArrow;
	public PowerUI.Element targetNames;
	public PowerUI.Element targetDistances;
	public PowerUI.Element targetButtons;

	public PowerUI.Element menuView;
	public PowerUI.Element menuToggleUI;
	public PowerUI.Element menuOptions;
	public PowerUI.Element menuControls;
	public PowerUI.Element menuGM;
	public PowerUI.Element menuButtonGM;

	public PowerUI.Element helmControls;
	public PowerUI.Element helmControlSpeedLabel;
	public PowerUI.Element helmControlSpeedPercent;
	public PowerUI.Element helmSpeedDown;
	public PowerUI.Element helmSpeedUp;
	public PowerUI.Element helmSpeedStop;
	public PowerUI.Element helmRollLeft;
	public PowerUI.Element helmRollRight;
	public PowerUI.Element helmSpeedBar;

	// Repair console
	public PowerUI.Element repairContainer;
	public PowerUI.Element repairNames;
	public PowerUI.Element repairInfo;
	public PowerUI.Element repairButtons;

	public PowerUI.Element focusContainer;
	public PowerUI.Element focusNames;
	public PowerUI.Element focusInfo0;
	public PowerUI.Element focusInfo1;
	public PowerUI.Element focusInfo2;
	public PowerUI.Element focusButtons;
	public PowerUI.Element frequencyChange;
	public PowerUI.Element frequencyChangeButton;

	public PowerUI.Element boostContainer;
	public PowerUI.Element boostNames;
	public PowerUI.Element boostButtons0;
	public PowerUI.Element boostButtons1;
	public PowerUI.Element boostButtons2;

	public PowerUI.Element chatContainer;
	public PowerUI.Element chatChannels;
	public PowerUI.Element chatSend;
	public PowerUI.Element chatQuickChat;
	public PowerUI.Element chatText;
	public PowerUI.Element chatScroller;
	public PowerUI.Element chatScollbar;


	// Log
	public PowerUI.Element logName;
	public PowerUI.Element logConsole;

	private PowerUI.Element primaryFunctions;
	private PowerUI.Element secondaryFunctions;
	private PowerUI.Element functionTemplate;
	private PowerUI.Element targetScrollbar;
	private PowerUI.Element targetScroller;

	// Log
	public PowerUI.Element logScroller;
	public PowerUI.Element logScrollbar;

	// Sort options
	public PowerUI.Element sortLabel;
	public PowerUI.Element sortName;
	public PowerUI.Element sortDefault;
	public PowerUI.Element sortDistance;

	// Update after a Render, useful for things that create or remove elements
	// that might not have wen a selectable area in the DOM
	public bool pendingUpdate = false;

	// Use the saved HTML/CSS from preferences?
	public int uiSkinningEnabled = 0;

	// Renders the Html to the MeshRenderer
	private Renderman renderer;

	// Our Css file that renders the page
	private string UIStyle = string.Empty;

	// The actual document
	private string UIHtml = string.Empty;

	// For debugging
	public bool showDebug = false;

	// Needs to be set to the ship console asap
	private ShipConsole shipConsole;

	// Performance logic, only check cleanup every cleanuptime
	private float cleanupTimeLeft = 0;
	private float cleanupTime = 1;

	// Just how many visible labels we have
	public int visibleLabels = 0;

	// Adjsut the Resulution by this much.  Make sure this scales with any
	// screen changes.  This fixes some problems with resolution issue on 
	// tablets.
	private float resolution = 1f;

	// Used to force the use of UI Builder labels
	public bool forceUIBuilderLabels = false;

	// Helper function to allow us to trigger a reset from the editor inspector
	public bool reload = false;

	public bool forceVisible = false; // Helper to GM the UI back to visible state.

	// Decides how many visible object labels before we switch to the Unity UI system.
	// We use a lower threshold on Tablets/Phones.
	private int useObjectLabelThreshold = 5;

	// There are two lists of functions per console, a primary and a secondary.
	private Dictionary<string, PowerUI.Element> primaryFunctionList;
	private Dictionary<string, PowerUI.Element> secondaryFunctionList;

	// State set by the UI and processed later by the console overlays
	private Dictionary<string, string> inputState;

	// Track stats from the gameobjects, indexed by their GUID which may be faster
	// than a Transform object.
	Dictionary<System.Guid,dalvevikStats> statsList;
	Dictionary<System.Guid,Element> labelList;
	
	// Another quick tick so we don't get rapid clicks.  This will separate
	// "quick" operation from things like entering a command sequence like
	// moving a direction.  We want those quick but if we press it multiple times
	// we may end up doing something we don't want to do.  Like exploding the 
	// ship.
	private float quickTick = .5f;
	private float quickTickLeft = 0f;

	// We track the default original HTML and CSS incase we need to 
	// switch back
	private string defaultHTML = string.Empty;
	private string defaultCSS = string.Empty;
	private string lastHTML = string.Empty;

	// Used for debugging
	public string currentHTML = string.Empty;

	// Trim the roundcorners on the menu box, which shouldn't be
	// rounded in the first place.
	public int roundCorderResolution = 4;

	// When set, SetElement3 skips all updates.
	public bool noNumber3;

	public static dalvevikUIBuilder GetSceneUIBuilder() {

		GameObject go = dalvevikSceneController.GetSceneControllerGameObject();
		if (go == null)
			return null;

		dalvevikUIBuilder ui = go.GetComponent<dalvevikUIBuilder>();
		return ui;

	}

	public void SetShipConsole(ShipConsole shipConsole) {
		this.Initialize();
		this.shipConsole = shipConsole;
	}

	public void CheckInitialized() {

		// initialized is set once Initialize has built the whole document in a room.
		if (this.initialized)
			return;

		this.Initialize();

	}

	// Update the document based on the parameters.  Example setting a new
	// color or changing a selection.
	// Css overrides should go after our default style one.
	void SetDocument(string HTML, string CSS) {

		// Make sure we are wrapped in style tags
		string css = CSS;
		// Callers may pass the CSS with or without its style tags; only a missing "<style" gets
		// wrapped.
		if (!css.Contains("<style"))
			css = "<style>" + css + "</style>";

		// Setting innerHTML is very expensive since it causes a long update
		// of all children and their children.  Try not to update the document
		// too often.
		lastHTML = css + HTML;
		try {
			// A parse failure is logged and swallowed, so the previous DOM may stay in place while
			// lastHTML already holds the new markup.
			UI.document.innerHTML = lastHTML;
		} catch {
			Debug.LogError("Invalid HTML/CSS");
		}
		
	}

	// Initialize the system
	public void Initialize() {

		Debug.Log("Initializing UIBuilder");

		// Should we show the Html?
		uiSkinningEnabled = PlayerPrefs.GetInt("uiSkinningEnabled",0);

		// Need some basic components
		this.sceneController = dalvevikSceneController.GetSceneController();
		this.dalvevikGlobal = dalvevikGlobalVariables.GetSceneGlobalVariables();
		this.dalvevikUIHelper = UIHelper.GetSceneUIHelper();
		this.chat = dalvevikChat.GetSceneChat();
		this.options = dalvevikOptions.GetSceneOptions();
		this.dalvevikNet = dalvevikNetworkController.GetSceneNetworkController();

		// Get our Stylesheet and HTML Document from Resources folder
		TextAsset t = (TextAsset)Resources.Load("UIBuilder/UIStyle");
		this.UIStyle = t.text;
		this.defaultCSS = t.text;

		// We must have some document since we load from preferences
		t = (TextAsset)Resources.Load("UIBuilder/UIHtml");
		this.UIHtml = t.text;
		this.defaultHTML = t.text;

		// Outside a Photon room, initialization stops once the text assets are loaded. The element
		// fields, lists and scrollers stay unset, and a later Initialize or CheckInitialized call
		// runs the whole process again.
		if (!dalvevikNet.InRoom())
			return;

		// Build StringBuilder, useful for construction large strings without
		// running into memory allocation issues.
		this.sb = new StringBuilder();

		// Start our engine
		UI.Start();

		// Adjust the corner rendering so we don't have too much room way up
		// in some large displays.
		PowerUI.Css.RoundCorner.Resolution = this.roundCorderResolution;

		// Set HTML resolution:
		UI.Resolution = new ResolutionInfo(1f);
		// SetMargins works in fixed pixels ("fpx") from Screen size minus the helper margins, for
		// example 1920 - 40 - 40 = 1840 wide. It runs before the scale changes so the root size
		// does not depend on it.
		this.SetMargins();

		// Adjust Scale
		this.resolution = dalvevikUIHelper.GetScale() * 2f;
		UI.Resolution = new ResolutionInfo(this.resolution);

		// The text filter mode, we use point filtering
		UI.TextFilterMode = FilterMode.Point;

		// Set our rate at which we update the document.  30 is pretty responsive, and some scenarios
		// we may be able to move push that down lower if it runs well.
		UI.SetRate(UPDATE_RATE);

		renderer = UI.GetRenderer();

		// Load up the document
		this.SetDocument(this.UIHtml,this.UIStyle);

		// Look for any saved HTML/CSS we might have saved localling
		// in PlayerPrefs
		this.LoadFromPrefs();

		// Cache our Divs for performance
		this.divLabels = UI.document.getElementById("labels");
		this.divConsole = UI.document.getElementById("console");

		this.divShipName = UI.document.getElementById("shipname");
		this.divConsoleName = UI.document.getElementById("consolename");
		this.divStats = UI.document.getElementById("stats");
		this.divStatsContainer = UI.document.getElementById("statscontainer");
		this.divStatsBackground = UI.document.getElementById("statsbackground");
		this.divScenarioInfo = UI.document.getElementById("scenarioinfo");

		this.consoleIDContainer = UI.document.getElementById("consoleIDContainer");

		this.consoleSwitchContainer = UI.document.getElementById("consoleSwitchContainer");
		this.consoleTargets = UI.document.getElementById("consoleTargets");
		this.consoleTargetsHeading = UI.document.getElementById("consoleTargetsHeading");
		this.consoleTargetsConsoles = UI.document.getElementById("consoleTargetsConsoles");
		this.consoleTargetsTargets = UI.document.getElementById("consoleTargetsTargets");
		this.consoleSwitchNames = UI.document.getElementById("consoleSwitchNames");
		this.consoleSwitchPlayers = UI.document.getElementById("consoleSwitchPlayers");
		this.consoleSwitchSwitches = UI.document.getElementById("consoleSwitchSwitches");
		this.consoleSwitchEjects = UI.document.getElementById("consoleSwitchEjects");

		this.targetScroller = UI.document.getElementById("targetScroller");
		this.targetContainer = UI.document.getElementById("targetContainer");
		this.targetInfoContainer = UI.document.getElementById("targetInfoContainer");
		this.targetInfo = UI.document.getElementById("targetInfo");
		this.targetInfoArrow = UI.document.getElementById("targetInfoArrow");
		this.targetNames = UI.document.getElementById("targetNames");
		this.targetDistances = UI.document.getElementById("targetDistances");
		this.targetButtons = UI.document.getElementById("targetButtons");
		this.menuView = UI.document.getElementById("menuView");
		this.menuToggleUI = UI.document.getElementById("menuToggleUI");
		this.menuOptions = UI.document.getElementById("menuOptions");
		this.menuControls = UI.document.getElementById("menuControls");
		this.menuGM = UI.document.getElementById("menuGM");
		this.menuButtonGM = UI.document.getElementById("menuButtonGM");
		this.primaryFunctions = UI.document.getElementById("primaryFunctions");
		this.secondaryFunctions = UI.document.getElementById("secondaryFunctions");

		this.helmControls = UI.document.getElementById("helmControls");
		this.helmControlSpeedLabel = UI.document.getElementById("helmControlSpeedLabel");
		this.helmControlSpeedPercent = UI.document.getElementById("helmControlSpeedPercent");
		this.helmSpeedDown = UI.document.getElementById("helmSpeedDown");
		this.helmSpeedUp = UI.document.getElementById("helmSpeedUp");
		this.helmSpeedStop = UI.document.getElementById("helmSpeedStop");
		this.helmRollLeft = UI.document.getElementById("helmRollLeft");
		this.helmRollRight = UI.document.getElementById("helmRollRight");
		this.helmSpeedBar = UI.document.getElementById("helmSpeedBar");

		this.repairContainer = UI.document.getElementById("repairContainer");
		this.repairNames = UI.document.getElementById("repairNames");
		this.repairInfo = UI.document.getElementById("repairInfo");
		this.repairButtons = UI.document.getElementById("repairButtons");


		this.focusContainer = UI.document.getElementById("focusContainer");
		this.focusNames = UI.document.getElementById("focusNames");
		this.focusInfo0 = UI.document.getElementById("focusInfo0");
		this.focusInfo1 = UI.document.getElementById("focusInfo1");
		this.focusInfo2 = UI.document.getElementById("focusInfo2");
		this.frequencyChange = UI.document.getElementById("frequencyChange");
		this.frequencyChangeButton = UI.document.getElementById("frequencyChangeButton");
		this.focusButtons = UI.document.getElementById("focusButtons");


		this.boostContainer = UI.document.getElementById("boostContainer");
		this.boostNames = UI.document.getElementById("boostNames");
		this.boostButtons0 = UI.document.getElementById("boostButtons0");
		this.boostButtons1 = UI.document.getElementById("boostButtons1");
		this.boostButtons2 = UI.document.getElementById("boostButtons2");

		this.chatContainer = UI.document.getElementById("chatContainer");
		this.chatChannels = UI.document.getElementById("chatChannels");
		this.chatSend = UI.document.getElementById("chatSend");
		this.chatText = UI.document.getElementById("chatText");
		this.chatQuickChat = UI.document.getElementById("chatQuickChat");
		this.chatScroller = UI.document.getElementById("chatScroller");

		this.divLogContainer = UI.document.getElementById("logContainer");
		this.logScroller = UI.document.getElementById("logScroller");
		this.logConsole = UI.document.getElementById("logConsole");
		this.logName = UI.document.getElementById("logName");

		this.sortLabel = UI.document.getElementById("sortLabel");
		this.sortName = UI.document.getElementById("sortName");
		this.sortDefault = UI.document.getElementById("sortDefault");
		this.sortDistance = UI.document.getElementById("sortDistance");

		this.functionTemplate = UI.document.getElementById("functionTemplate");

		this.ClearFunctionLists();
		this.ClearInputState();

		this.dalvevikGlobal.ClearCache();

		// Reset our list of objects and labels
		this.statsList = new Dictionary<System.Guid,dalvevikStats>();
		this.labelList = new Dictionary<System.Guid, Element>();
		
		// Reset the label threshold, this is the number of visible labels before
		// we switch to the Unity UI system if one was assigned.
		this.useObjectLabelThreshold = 10;

		// Use a lower threshold on mobile.
		if (dalvevikGlobalVariables.IsIOS() || dalvevikGlobalVariables.IsAndroid()) {
			this.useObjectLabelThreshold = 5;
		}

		this.InitScrollers();

		// Trigger the next render
		UI.RedrawNow();

		// Done
		this.initialized = true;
		Debug.Log("UI Init Complete");

	}

	public void SwitchConsole() {

		this.ClearFunctionLists();
		this.ClearInputState();

		this.dalvevikGlobal.ClearCache();

	}

	// Override the document with a new set of HTML and
	// CSS.  Useful for working with the preview templates.
	public void SetDocumentSimple(string html, string css) {

		this.SetDocument(html, css);

		// Reset some stuff incase we come back to the library
		this.ClearFunctionLists();
		this.dalvevikGlobal.ClearCache();

		this.statsList = new Dictionary<System.Guid,dalvevikStats>();
		this.labelList = new Dictionary<System.Guid, Element>();
	}

	public void UpdateChatScroller(bool forceUpdate) {
		this.UpdateScroller(this.chatScollbar, this.chatScroller, forceUpdate);
	}

	public void UpdateLogScroller(bool forceUpdate) {
		this.UpdateScroller(this.logScrollbar, this.logScroller, forceUpdate);
	}

	private void UpdateScroller(PowerUI.Element scrollbar, PowerUI.Element scroller, bool forceUpdate) {

		this.InitScrollers();

		if (scrollbar == null)
			return;

		if (scroller == null)
			return;

		if (scrollbar.childNodes == null)
			return;

		// The child node is the actual scroller element
		Element child = scrollbar.childNodes[1];

		// See if we are moused over, and if we should update
		// scroll bar position
		bool isMousedOver = child.IsMousedOver();
		bool needsUpdate = false;

		int scollbarPixels = dalvevikGlobalVariables.CheckInt(child.style.height.Replace("px",string.Empty));
		int scollbarPixelsScroll = child.scrollHeight;
		
		int scollPixels = dalvevikGlobalVariables.CheckInt(scroller.style.height.Replace("px",string.Empty));
		int scrollerPixelsScroll = scroller.scrollHeight;
		int scollerPixelsTotal = scroller.contentHeight;
		
		// Scrolling is only needed when the content is taller than the visible scroll area.
		if (scollerPixelsTotal > scrollerPixelsScroll)
			needsUpdate = true;

		// Update the scroller to the bottom
		if (forceUpdate || (needsUpdate && !isMousedOver))
			scroller.scrollTop = Mathf.Abs(scollerPixelsTotal - scrollerPixelsScroll) + 1;

		
	}

	public void InitScrollers() {

		if (this.targetScroller != null) {
			PowerUI.InputTag tag = this.targetScroller.VerticalScrollbar;
			if (tag == null) {
				Debug.Log("targetScroller.VerticalScrollbar is null");
			} else {
				this.targetScrollbar = tag.Element;
				if (this.targetScrollbar != null) {
					this.SetClassName(this.targetScrollbar, "targetScrollbar");
					// The generated scrollbar elements get fixed class names, such as
					// "logScrollbar_0" and "logScrollbar_1", so the stylesheet can style each part
					// by its index.
					for (int i = 0; i < this.targetScrollbar.childNodes.Count; i++) {
						PowerUI.Element e = this.targetScrollbar.childNodes[i];
						this.SetClassName(e,"targetScrollbar_" + i.ToString());
					}
				}
			}
		}

		if (this.logScroller != null) {
			PowerUI.InputTag tag = this.logScroller.VerticalScrollbar;
			if (tag == null) {
				Debug.Log("logScroller.VerticalScrollbar is null");
			} else {
				this.logScrollbar = tag.Element;
				if (this.logScrollbar != null) {
					this.SetClassName(this.logScrollbar, "logScrollbar");
					for (int i = 0; i < this.logScrollbar.childNodes.Count; i++) {
						PowerUI.Element e = this.logScrollbar.childNodes[i];
						this.SetClassName(e,"logScrollbar_" + i.ToString());
					}
				}
			}
		}

		if (this.chatScroller != null) {
			PowerUI.InputTag tag = this.chatScroller.VerticalScrollbar;
			if (tag == null) {
				Debug.Log("chatSCroller.VeritcalScrollbar is null");
			} else {
				this.chatScollbar = tag.Element;
				if (this.chatScollbar != null) {
					this.SetClassName(this.chatScollbar, "chatScrollbar");
					for (int i = 0; i < this.chatScollbar.childNodes.Count; i++) {
						PowerUI.Element e = this.chatScollbar.childNodes[i];
						this.SetClassName(e,"chatScrollbar_" + i.ToString());
					}
				}
			}
		}
		
	}

	// Restore our saved CSS/HTML, should be in body that contains what gets rendered
	public void LoadFromPrefs() {

		this.uiSkinningEnabled = PlayerPrefs.GetInt("uiSkinningEnabled",0);
		if (uiSkinningEnabled == 0)
			return;

		string html = PlayerPrefs.GetString("uiHTML",string.Empty).Trim();
		string css = PlayerPrefs.GetString("uiCSS",string.Empty).Trim();

		// Defaults
		if (html == string.Empty)
			html = this.defaultHTML;

		// A saved stylesheet that is empty or only an empty style pair falls back to the bundled
		// one, because SetDocument would otherwise turn an empty string into exactly that pair.
		if (css == string.Empty || css == "<style></style>")
			css = this.defaultCSS;

		SetDocument(html,css);

	}

	public string GetDefaultHTML() {
		return this.defaultHTML;
	}

	public string GetDefaultCSS() {
		return this.defaultCSS;
	}

	// Handle options like islands on the mobile phone
	private void SetMargins() {


		PowerUI.Element e = UI.document.html;

		if (e != null) {

			e.style.left = this.dalvevikUIHelper.masterMarginLeft.ToString() + "fpx";
			e.style.top = this.dalvevikUIHelper.masterMarginTop.ToString() + "fpx";
			int width = Screen.width;
			width -= this.dalvevikUIHelper.masterMarginLeft;
			width -= this.dalvevikUIHelper.masterMarginRight;
			int height = Screen.height;
			height -= this.dalvevikUIHelper.masterMarginTop;
			height -= this.dalvevikUIHelper.masterMarginBottom;
			e.style.width = width.ToString() + "fpx";
			e.style.height = height.ToString() + "fpx";

		}

	}

	void Start() {

		this.CheckInitialized();

	}

	public bool UseGUILabels() {

		// Use Power UI labels or old GUI text ones?
		if (this.forceUIBuilderLabels) {
			return false;
		}

		// Enabled?
		if (!dalvevikUIHelper.useBuilderLabels)
			return true;

		// Use fast unity 3D labels if we have a few of them
		if (this.visibleLabels < this.useObjectLabelThreshold)
			return true;

		// Otherwise, use the new Power UI ones
		return false;
	}

	// Update is called once per frame
	void Update () {

		// The quick tick counts down in real time and is clamped to [0, quickTick]. Since
		// GetButton can set it to quickTick * qtFactor, a factor above 1 is cut back to quickTick
		// on the next frame.
		this.quickTickLeft = Mathf.Clamp(this.quickTickLeft - Time.deltaTime, 0f, quickTick);

		// Let people reload
		if (this.reload) {
			this.reload = false;
			this.Initialize();
		}

		// Show contents of the document when pressed
		if (this.showDebug) {
			this.showDebug = false;
			this.ShowDebug();
		}

		if (this.forceVisible) {
			this.forceVisible = false;
			SetVisible(true);
		}


		// Only do this periodically
		this.cleanupTimeLeft = Mathf.Clamp(this.cleanupTimeLeft - Time.deltaTime, 0f, this.cleanupTime);
		// Cleanup runs at most once per cleanupTime (1 s). An exception is logged, not thrown, so
		// a bad entry cannot stop the per-frame label updates.
		if (this.cleanupTimeLeft <= 0f) {

			this.cleanupTimeLeft = this.cleanupTime;

			try {
				this.Cleanup();
			} catch (System.Exception e) {
				Debug.Log("Cleanup had an error: " + e.Message);
			}

		}

		// Using the builder?
		if (!dalvevikUIHelper.useBuilder)
			return;

		// Check console
		if (this.UseShipConsole()) {
			if (this.shipConsole.HideUI()) {
				// Disable the UI
				SetVisible(false);
			} else {
				SetVisible(true);
			}
		} else {
			return;
		}

		// When GUI labels are in use, the DOM labels are still visited but are hidden.
		bool forceHideLabels = false;
		if (this.UseGUILabels())
			forceHideLabels = true;

		if (this.statsList == null)
			return;

		// Update our labels
		foreach (System.Guid g in this.statsList.Keys) {
			dalvevikStats s = this.statsList[g];
			if (s == null)
				continue;
			
			this.UpdateObjectLabel(s, forceHideLabels);
		}
		
	}

	private void Cleanup() {

		List<System.Guid> removeThese = new List<System.Guid>();
		int visibleLabelsTemp = 0;

		// Each Update remove our removed transforms from our list.
		if (this.statsList != null) {
			foreach (System.Guid g in statsList.Keys) {
				
				dalvevikStats s = statsList[g];
				if (s == null) {
					removeThese.Add(g);
					continue;
				} else if (s.labelIsVisible) {
					visibleLabelsTemp ++;
				}
				
			}
		}

		// Set the number of visible labels so we know which renderer to use
		this.visibleLabels = visibleLabelsTemp;

		// Remove objects that should no longer be tracked or that are 
		// inconsistent
		if (this.labelList != null) {
			foreach (System.Guid g in this.labelList.Keys) {
				Element e = this.labelList[g];
				if (e == null) {
					removeThese.Add(g);
				} else if (!this.statsList.ContainsKey(g)) {
					// This stat item was removed
					removeThese.Add(g);
				}
			}
		}

		// Are we removing anything?
		if (removeThese.Count <= 0)
			return;

		// Loop through removing the objects from our lists.
		foreach (System.Guid g in removeThese) {

			if (this.statsList.ContainsKey(g))
				this.statsList.Remove(g);

			if (this.labelList.ContainsKey(g)) {
				Element e = this.labelList[g];
				try {
					if (e != null) {
						// Clear the cache
						this.dalvevikGlobal.RemoveCache(e.value);
						this.divLabels.removeChild(e);
					}
				} catch { }
				this.labelList.Remove(g);
			}
		
		}



	}
	
	private void ShowDebug() {

		if (UI.document == null)
			return;

		this.currentHTML = UI.document.innerHTML;
		Debug.Log(UI.document.innerHTML);

	}

	// Toggle visibility of the entire UI
	public static void SetVisible(bool b) {

		if (UI.document == null)
			return;

		if (UI.document.html == null)
			return;

		// Toggle the rendering of the UI
		if (!b) {

			// Both branches return early when the state is already set, which avoids a forced
			// redraw every frame from Update.
			if (UI.document.html.style.display == "none")
				return;

			// Disable the UI
			SetDisplay(UI.document.html, "none");

		} else {

			if (UI.document.html.style.display == "block")
				return;

			SetDisplay(UI.document.html, "block");
		}

		// Force the update
		UI.RedrawNow();

	}

	// Set the element's content if it changed
	public void SetElement(Element e, string s) {

		if (e == null)
			return;

		// Writing innerHTML rebuilds the element's children, so an unchanged string is skipped.
		if (e.innerHTML == s) 
			return;

		e.innerHTML = s;

	}

	// Same as SetElement, kept for separate callers.
	public void SetElement1(Element e, string s) {

		if (e == null)
			return;
		
		if (e.innerHTML == s) 
			return;

		e.innerHTML = s;

	}

	public void SetElement2(Element e, string s) {

		if (e == null)
			return;
		
		if (e.innerHTML == s) 
			return;

		e.innerHTML = s;

	}

	public void SetElement3(Element e, string s) {


		// Only this variant checks noNumber3, which lets callers turn off one group of updates
		// without touching the others.
		if (noNumber3)
			return;

		if (e == null)
			return;
		
		if (e.innerHTML == s) 
			return;

		e.innerHTML = s;

	}

	// Does the chat text box have focus?
	// In which case we don't process inputs from 
	// the keyboaord or gamepad.
	public bool TextBoxFocused() {

		if (this.chatText == null)
			return false;

		return this.chatText.focused;

	}

	// GetButton helper that ignores the keyboard/gamepad
	// if the chat textbox is in use
	public bool GetButton(string name, float qtFactor) {
		
		// Keyboard and gamepad input is ignored while the chat box has focus, so typing does not
		// fire ship controls.
		if (this.TextBoxFocused())
			return false;

		// While the quick tick is running, every button reads as up, not only the one that armed
		// it.
		if (this.quickTickLeft > 0f)
			return false;

		bool b = Input.GetButton(name);
		if (b)
			this.quickTickLeft = this.quickTick * qtFactor; // Slow down most GetButton actions only

		return b;

	}

	public bool GetKeyDown(KeyCode k) {

		if (this.TextBoxFocused())
			return false;
		
		return Input.GetKeyDown(k);
		
	}
	
	public bool GetKey(KeyCode k) {

		if (this.TextBoxFocused())
			return false;
		
		return Input.GetKey(k);
		
	}

	public bool GetKeyUp(KeyCode k) {

		if (this.TextBoxFocused())
			return false;
		
		return Input.GetKeyUp(k);
		
	}

	public static void UIHandlerUP(PowerUI.UIEvent mouseEvent) {

		dalvevikUIBuilder ui = GetSceneUIBuilder();
		if (ui != null) {
			ui.UIHandlerProcessor(mouseEvent,"up");
		}
	}

	// Handles Enter key in the ChatText box
	public static void HandleChatFormSubmit(FormData formData) {

		dalvevikChat chat = dalvevikChat.GetSceneChat();
		if (chat == null)
			return;

		// Send the chat text
		chat.HandleChatSend();
			
	}

	// This function is called whenev er a mouse is clicked.  Since our HTML and CSS are all
	// one document it is easy to handle all GUI functions here.
	public static void UIHandler(PowerUI.UIEvent mouseEvent) {

		dalvevikUIBuilder ui = GetSceneUIBuilder();
		if (ui != null) {
			ui.UIHandlerProcessor(mouseEvent,"down");
		}

	}

	public void UIHandlerProcessor(PowerUI.UIEvent mouseEvent, string state) {

		// Get all of our variables.  We are using the value attribute to pass the info.
		string click = string.Empty;

		// inputState is null until Initialize or SwitchConsole runs, and the helm and component
		// branches below write into it.
		if (this.inputState == null) {
			this.ClearInputState();
		}


		try {
			// The clicked element's value attribute carries the command, lowercased. An element
			// with no value throws here and the click is dropped.
			click = mouseEvent.target["value"].ToString().ToLower();
		} catch {
			return;
		}

		if (click == string.Empty)
			return;

		if (this.shipConsole == null)
			return;

		if (click == "view") {

			// Check quicktick
			if (this.quickTickLeft > 0f)
				return;

			this.quickTickLeft = this.quickTick;
			this.shipConsole.HandleClickedView();

		} else if (click == "toggleui") {

			// Check quicktick
			if (this.quickTickLeft > 0f)
				return;

			this.quickTickLeft = this.quickTick;
			this.shipConsole.HandleHideUI(true);

		} else if (click == "options") {

			// Check quicktick
			if (this.quickTickLeft > 0f)
				return;

			this.quickTickLeft = this.quickTick;
			this.shipConsole.HandleClickedOptions();

		} else if (click == "controls") {

			// Check quicktick
			if (this.quickTickLeft > 0f)
				return;

			this.quickTickLeft = this.quickTick;
			this.shipConsole.HandleClickedControls();

		} else if (click == "gm") {

			// Check quicktick
			if (this.quickTickLeft > 0f)
				return;

			this.quickTickLeft = this.quickTick;
			this.shipConsole.HandleClickedGM();

		} else if (click.StartsWith("objectlabel_")) {
			
			// Check quicktick
			if (this.quickTickLeft > 0f)
				return;
			
			this.quickTickLeft = this.quickTick;
			
			// Replace removes every occurrence of the prefix, not just the leading one; GUID text
			// never contains it, so only the leading copy is stripped here.
			string id = click.Replace("objectlabel_",string.Empty);
			try {
				System.Guid g = new System.Guid(id);
				if (g == System.Guid.Empty)
					return;
				this.ProcessLabelClick(g);
			} catch {
				// Not a valid GUID?  Ignore
			}
			
		} else if (click.StartsWith("functionid_")) {
			
			string id = click.Replace("functionid_",string.Empty);

			// SHould this be processed now, or sent to the component overlays to
			// be handled down the road?
			if (id.StartsWith("componentbuttonid_")) {

				// Change the triggered ID
				id = id.Replace("componentbuttonid_","buttonid_");

				// Stuff the inputState
				this.inputState[id] = state.ToLower();
			} else {

				// Check quicktick
				if (this.quickTickLeft > 0f)
					return;

				// Arming the quick tick here blocks every other quick-ticked click, and GetButton,
				// for half a second, so one press cannot fire two console functions.
				this.quickTickLeft = this.quickTick;
				
				// Process once
				this.shipConsole.HandleFunctionClick(id);

			}
			
		} else if (click.StartsWith("switch_")) {

			// Check quicktick
			if (this.quickTickLeft > 0f)
				return;

			this.quickTickLeft = this.quickTick;	
			string id = click.Replace("switch_",string.Empty);
			this.shipConsole.HandleSwitch(id);

		} else if (click.StartsWith("eject_")) {

			// Check quicktick
			if (this.quickTickLeft > 0f)
				return;

			this.quickTickLeft = this.quickTick;
			
			string id = click.Replace("eject_",string.Empty);
			this.shipConsole.HandleEject(id);

		} else if (click.StartsWith("target_")) {

			// Check quicktick
			if (this.quickTickLeft > 0f)
				return;

			this.quickTickLeft = this.quickTick;
			
			string id = click.Replace("target_",string.Empty);
			this.shipConsole.HandleTarget(id);
			
		} else if (click.StartsWith("sort_")) {

			// Check quicktick
			if (this.quickTickLeft > 0f)
				return;

			this.quickTickLeft = this.quickTick;
			
			
			string id = click.Replace("sort_",string.Empty);
			this.shipConsole.HandleSort(id);
			
		} else if (click.StartsWith("helm_")) {
			
			string id = click.Replace("helm_",string.Empty);

			// We process these from the Console Overlay later, so set state now and
			// process later.
			this.inputState[id] = state.ToLower();

			// Play click sometimes on helm
			if (this.shipConsole.shipConsoleHelm != null)
				this.shipConsole.shipConsoleHelm.PlayClickSometimes();
			
		} else if (click.StartsWith("repair_")) {
			
			string id = click.Replace("repair_",string.Empty);
			this.shipConsole.HandleRepair(id);
			
		} else if (click.StartsWith("boost_")) {
			
			string id = click.Replace("boost_",string.Empty);
			this.shipConsole.HandleBoost(id);
			
		} else if (click.StartsWith("focus_")) {
			
			string id = click.Replace("focus_",string.Empty);
			this.shipConsole.HandleFocus(id);

		} else if (click.StartsWith("chatchannel_")) {
			
			// Check quicktick
			if (this.quickTickLeft > 0f)
				return;
			
			this.quickTickLeft = this.quickTick;
			
			string id = click.Replace("chatchannel_",string.Empty);
			dalvevikChat c = dalvevikChat.GetSceneChat();
			if (c != null)
				c.SetCurrentChannel(dalvevikGlobalVariables.CheckInt(id));
			
		} else if (click == "chatquickchat") {

			// Check quicktick
			if (this.quickTickLeft > 0f)
				return;
			
			this.quickTickLeft = this.quickTick;
			
			dalvevikChat c = dalvevikChat.GetSceneChat();
			if (c != null)
				c.HandleQuickChat();
			
		} else if (click == "chatsend") {
			
			// Check quicktick
			if (this.quickTickLeft > 0f)
				return;
			
			this.quickTickLeft = this.quickTick;

			// Chat
			dalvevikChat c = dalvevikChat.GetSceneChat();
			if (c == null)
				return;
			
			// Send the chat text
			c.HandleChatSend();
			
		} else if (click.StartsWith("frequencychange_")) {

			// Check quicktick
			if (this.quickTickLeft > 0f)
				return;
			
			this.quickTickLeft = this.quickTick;
			
			this.shipConsole.HandleFrequencyChange();
			
		}

	}

	// Find the stats with this GUID and touch its target.
	public void ProcessLabelClick(System.Guid guid) {

		// This is a linear scan that matches on the stats object's own GUID, and only the first
		// match is touched.
		foreach (System.Guid g in this.statsList.Keys) {

			dalvevikStats s = this.statsList[g];
			if (s == null)
				continue;

			if (s.localGUID != guid)
				continue;

			s.TouchTarget();
			return;

		}
	}

	public void ClearByPrefix(string prefix, string exclude) {

		// Iterate over a copy of the keys because writing to inputState while enumerating its own
		// Keys would invalidate the enumerator.
		foreach (string s in new List<string>(this.inputState.Keys)) {
			if (s == exclude)
				continue;
			if (s.StartsWith(prefix)) {
				this.inputState[s] = string.Empty;
			}
		}

	}

	public void ClearByKey(string key) {

		// Unlike the Input* readers, this adds the key if it is missing.
		this.inputState[key] = string.Empty;

	}

	// Return if we are down, but only if we are down just once
	// Otherwise we get multiple on fires
	public bool InputDown(string key, bool flushIfTrue = false) {

		if (this.inputState == null)
			return false;

		if (!this.inputState.ContainsKey(key))
			return false;

		// Only the exact state "down" counts. With flushIfTrue, the entry is emptied so the same
		// press reports true once.
		if (this.inputState[key] == "down") {

			// flush and return true just once
			if (flushIfTrue)
				this.inputState[key] = string.Empty;

			return true;
		}

		return false;
	}

	// Return if we are up, but only if we are down just once
	// Otherwise we get multiple on fires
	public bool InputUp(string key, bool flushIfTrue) {

		if (this.inputState == null)
			return false;

		if (!this.inputState.ContainsKey(key))
			return false;
		
		if (this.inputState[key] == "up") {
			
			// flush and return true just once
			if (flushIfTrue)
				this.inputState[key] = string.Empty;
			
			return true;
		}
		
		return false;
	}

	// We keep another list of state that might get set by the UI but
	// processed later, by the consoleUIOverlay.  We can't set the
	// state directly from the UIProcessor so we go through this secondary
	// mechanism.
	private void ClearInputState() {
		this.inputState = new Dictionary<string,string>();
	}

	// There are two lists of functions per console, a primary and a
	// secondary.  We use these to keep track of how many functions there
	// are and if they are active or not.  We clear them on Start
	private void ClearFunctionLists() {
		// The cached element lists and their DOM containers are emptied together, so no key can
		// point at a node that was removed.
		this.primaryFunctionList = new Dictionary<string, PowerUI.Element>();
		this.secondaryFunctionList = new Dictionary<string, PowerUI.Element>();

		if (this.primaryFunctions != null)
			this.primaryFunctions.innerHTML = string.Empty;

		if (this.secondaryFunctions != null)
			this.secondaryFunctions.innerHTML = string.Empty;

	}

	public void HideFunction(string functionID) {

		// Locate the Element to hide.  This will be inside one
		// of the lists.
		string key = "functionID_" + functionID;

		// The key may be in either list or in both, so both are checked. Hiding keeps the element
		// and its cached text, so showing it again is cheap.
		if (this.primaryFunctionList != null) {
			if (this.primaryFunctionList.ContainsKey(key)) {
				SetDisplay(this.primaryFunctionList[key],"none");
			}
		}
		
		if (this.secondaryFunctionList != null) {
			if (this.secondaryFunctionList.ContainsKey(key)) {
				SetDisplay(this.secondaryFunctionList[key],"none");
			}
		}

	}

	// Simple Display Function
	public void DisplayFunction(
		int list, 
		bool available, 
		string functionID, 
		string infoText, 
		string buttonText) {
		
		this.DisplayFunction(
			list, 
			dalvevikUIBuilder.FunctionType.Default, 
			available, 
			functionID, 
			infoText,
			buttonText,
			string.Empty,
			string.Empty,
			null,
			string.Empty,
			null);
	}

	public void DisplayFunction(
		int list, 
		dalvevikUIBuilder.FunctionType functionType,
		bool available, 
		string functionID, 
		string infoText, 
		string buttonText,
		string titleSubText,
		string subText,
		List<SubButton> subButtonList,
		string subTextSecondary,
		List<SubButton> subButtonListSecondary
		) {

		// Every function container Element has an ID set to this.  We use this
		// to locate the container and set it's text appropriately.
		string key = "functionID_" + functionID;
		PowerUI.Element function = null;

		// The list function just means 0=primary, 1=secondary.  We keep these separate
		// primarily for the mobile versions of the UI.
		if (list == 0) {
			if (this.primaryFunctionList.ContainsKey(key)) {
				function = this.primaryFunctionList[key];
			}
		} else {
			if (this.secondaryFunctionList.ContainsKey(key)) {
				function = this.secondaryFunctionList[key];
			}
		}
		
		// Function might not exist
		if (function == null) {
			// AddFunction works from the template element; if the template is missing from the
			// document, no function can be shown and this call does nothing.
			function = this.AddFunction(list, functionType, key);
		}
		
		// Stil null?
		if (function == null)
			return;

			
		// Always make sure the function is visible
		SetDisplay(function, "block");
		
		// Set information about the function:
		string realKey = key + "_infoText";
		string newValue = dalvevikUIHelper.LanguageFilter(infoText);

		// NeedsUpdate is keyed per function and per field, such as "functionID_fire_infoText", so
		// innerHTML is only written when the filtered text changes. ClearCache on a console switch
		// forces everything to be rewritten.
		if (dalvevikGlobal.NeedsUpdate(realKey,newValue)) {

			Element titleElement = this.FindFunctionTitle(function);
			this.SetElement(titleElement, newValue);

		}

		// Update the button title if we've changed it
		realKey = key + "_buttonText";
		newValue = dalvevikUIHelper.LanguageFilter(buttonText);

		if (dalvevikGlobal.NeedsUpdate(realKey,newValue)) {

			Element buttonTextElement = this.FindFunctionButtonText(function);
			this.SetElement(buttonTextElement, newValue);

		}
		
		// Set the title subtext if we have it
		Element titleSubTextElement = this.FindFunctionTitleSubText(function);
		
		if (titleSubTextElement != null) {
			// An empty subtitle hides its element. The cached value is left alone, so hiding it
			// never causes a rewrite.
			if (titleSubText == string.Empty) {
				SetDisplay(titleSubTextElement,"none");
			} else {
				SetDisplay(titleSubTextElement,"block");
				
				// Updated?
				realKey = key + "_titleSubText";
				newValue = titleSubText;

				// Update
				if (dalvevikGlobal.NeedsUpdate(realKey,newValue)) {
					titleSubTextElement.innerHTML = newValue;
				}
			}
		}
		
		// Find functionSubText
		Element functionSubTextElement = this.FindFunctionSubText(function);
		
		if (functionSubTextElement != null) {
			
			// We stored some subButtons
			bool hasSubButtons = false;
			if (subButtonList != null) {
				if (subButtonList.Count > 0) {
					hasSubButtons = true;
				}
			}
			
			// Set subText based on our SubButtonList
			if (hasSubButtons) {
				// A non-empty sub button list replaces any subText the caller passed in. An empty
				// or null list leaves the caller's text in use.
				subText = this.ButtonListToSubText(key, subButtonList, 0);
			}
			
			// Check visibility
			if (subText == string.Empty) {
				SetDisplay(functionSubTextElement,"none");
			} else {
				SetDisplay(functionSubTextElement,"block");
				
				// Updated?
				realKey = key + "_subText";
				newValue = dalvevikUIHelper.LanguageFilter(subText);
				
				// Update
				if (dalvevikGlobal.NeedsUpdate(realKey,newValue)) {
					functionSubTextElement.innerHTML = newValue;
				}
				
			}
		}
		
		// Find functionSubTextSecondary
		Element functionSubTextSecondaryElement = this.FindFunctionSubTextSecondary(function);
		
		if (functionSubTextSecondaryElement != null) {
			
			// We stored some subButtons
			bool hasSubButtonsSecondary = false;
			if (subButtonListSecondary != null) {
				if (subButtonListSecondary.Count > 0) {
					hasSubButtonsSecondary = true;
				}
			}
			
			// Set subText based on our SubButtonList
			if (hasSubButtonsSecondary) {
				subTextSecondary = this.ButtonListToSubText(key, subButtonListSecondary, 1);
			}
			
			// Check visibility
			if (subTextSecondary == string.Empty) {
				SetDisplay(functionSubTextSecondaryElement,"none");
			} else {
				SetDisplay(functionSubTextSecondaryElement,"block");
				
				// Updated?
				realKey = key + "_subTextSecondary";
				newValue = dalvevikUIHelper.LanguageFilter(subTextSecondary);
				
				// Update
				if (dalvevikGlobal.NeedsUpdate(realKey,newValue)) {
					functionSubTextSecondaryElement.innerHTML = newValue;
				}
				
			}
		}
		
		// Set the function in the correct state
		Element functionButtonElement = this.FindFunctionButton(function);
		
		if (functionButtonElement != null) {
			
			// See if the button should be enabled or not
			if (!available) {
				this.SetClassName(functionButtonElement,"function functionNA");
				// An unavailable button has its handler and value cleared, so a click on it
				// reaches UIHandlerProcessor with an empty value and is ignored.
				functionButtonElement["onmousedown"] = string.Empty;
				functionButtonElement.value = string.Empty;
			} else {
				
				// Different class for weapon consoles where the functions
				// are red to indicate their special status.
				if (functionType == dalvevikUIBuilder.FunctionType.Default) {
					this.SetClassName(functionButtonElement,"function functionDefault");
					functionButtonElement["onmousedown"] = "dalvevikUIBuilder.UIHandler";
					// The value is the function key, for example "functionID_fire".
					// UIHandlerProcessor lowercases it to "functionid_fire" and strips the prefix,
					// so console function ids reach the console in lowercase.
					functionButtonElement.value = key;
				} else if (functionType == dalvevikUIBuilder.FunctionType.Weapon) {
					this.SetClassName(functionButtonElement,"function functionWeapon");
					functionButtonElement["onmousedown"] = "dalvevikUIBuilder.UIHandler";
					functionButtonElement.value = key;
				} else if (functionType == dalvevikUIBuilder.FunctionType.Yellow) {
					this.SetClassName(functionButtonElement,"function functionYellow");
					functionButtonElement["onmousedown"] = "dalvevikUIBuilder.UIHandler";
					functionButtonElement.value = key;
				} else if (functionType == dalvevikUIBuilder.FunctionType.Red) {
					this.SetClassName(functionButtonElement,"function functionRed");
					functionButtonElement["onmousedown"] = "dalvevikUIBuilder.UIHandler";
					functionButtonElement.value = key;
				} else if (functionType == dalvevikUIBuilder.FunctionType.NotUsed) {
					this.SetClassName(functionButtonElement,"function functionNotUsed");
					functionButtonElement["onmousedown"] = string.Empty;
					functionButtonElement.value = string.Empty;
				}
			}
		}
	}

	public void SetClassName(PowerUI.Element e, string className) {

		// This is slow as crap so we skip it if we don't need to.
		if (e.className == className) 
			return;

		e.className = className;

	}

	private string ButtonListToSubText(string key, List<SubButton> subButtonList, int row) {

		string html = string.Empty;

		for (int i = 0; i < subButtonList.Count; i ++) {
			
			SubButton sb = subButtonList[i];
			string button = string.Empty;

			// With more than four sub buttons, every button uses the small style and the same
			// slot-0 class, so only the selected state sets them apart. Four or fewer get their
			// own class per index.
			if (subButtonList.Count > 4) {
				button += "<div class=\"functionSubButtonSmall";
				button += " functionSubButton0";
				if (sb.active) {
					button += " functionSubButton0Selected";
				}
			} else {
				button += "<div class=\"functionSubButton";
				string sbn = " functionSubButton" + i.ToString();
					
				// A button whose text is "red" or "yellow", in any case, takes the colour class in
				// place of its index class, and its Selected class follows the same name.
				if (sb.text.ToLower() == "red") {
					sbn = " functionSubButtonRed";
				} else if (sb.text.ToLower() == "yellow") {
					sbn = " functionSubButtonYellow";
				}
				button += sbn;
				if (sb.active) {
					// This gives, for example, "functionSubButton2 functionSubButton2Selected";
					// the base class stays and the Selected variant is added after it.
					button = button + sbn + "Selected";
				}
			}
				
			button += "\"";
			button += " onmousedown=\"dalvevikUIBuilder.UIHandler\"";
			string str = button;
			// The value has the form key + "_sub" + row + "_" + index. With key "functionID_fire",
			// row 1 and index 2 it is "functionID_fire_sub1_2", and after lowercasing and prefix
			// removal the console receives "fire_sub1_2".
			button = str + " value=\"" + key + "_sub" + row.ToString() + "_" + i.ToString() + "\"";
			button += ">";
			button += dalvevikUIHelper.LanguageFilter(sb.text);
			button += "</div>";
			
			html += button;
			
		}

		return html;
	}

	// Add a new function
	private PowerUI.Element AddFunction(int list, dalvevikUIBuilder.FunctionType functionType, string key) {

		// Sanity
		if (this.functionTemplate == null)
			return null;
		
		// Create the element
		PowerUI.Element e = new PowerUI.Element("<div id=\""+key+"\" />");
		// The new container gets the template's inner markup, so every Find* helper below relies
		// on the template holding elements with those class names. The first match wins.
		e.className = "functionTemplate";

		// Copy the function template.
		e.innerHTML = this.functionTemplate.innerHTML;
		
		// Append and save
		if (list == 0) {
			this.primaryFunctions.AppendNewChild(e);
			// Dictionary.Add throws on a duplicate key. The lookup above avoids that as long as
			// the lists are only changed through this path.
			this.primaryFunctionList.Add(key, e);
		} else {
			this.secondaryFunctions.AppendNewChild(e);
			this.secondaryFunctionList.Add(key, e);
		}

		return e;

	}

	// Locates the functionTitle element
	private PowerUI.Element FindFunctionTitle(PowerUI.Element function) {

		List<Element> es = function.getElementsByClassName("functionTitle");
		if (es == null)
			return null;

		if (es.Count <= 0)
			return null;

		return es[0];

	}

	private PowerUI.Element FindFunctionTitleSubText(PowerUI.Element function) {
		
		List<Element> es = function.getElementsByClassName("functionTitleSubText");
		if (es == null)
			return null;
		
		if (es.Count <= 0)
			return null;
		
		return es[0];
		
	}

	private PowerUI.Element FindFunctionSubText(PowerUI.Element function) {
		
		List<Element> es = function.getElementsByClassName("functionSubText");
		if (es == null)
			return null;
		
		if (es.Count <= 0)
			return null;
		
		return es[0];
		
	}

	private PowerUI.Element FindFunctionSubTextSecondary(PowerUI.Element function) {
		
		List<Element> es = function.getElementsByClassName("functionSubTextSecondary");
		if (es == null)
			return null;
		
		if (es.Count <= 0)
			return null;
		
		return es[0];
		
	}
	
	private PowerUI.Element FindFunctionButtonText(PowerUI.Element function) {
		
		List<Element> es = function.getElementsByClassName("functionText");
		if (es == null)
			return null;
		
		if (es.Count <= 0)
			return null;
		
		return es[0];
		
	}

	private PowerUI.Element FindFunctionButton(PowerUI.Element function) {
		
		// The container itself has the class "functionTemplate", not "function", so this search
		// only matches the button inside the copied template.
		List<Element> es = function.getElementsByClassName("function");
		if (es == null)
			return null;
		
		if (es.Count <= 0)
			return null;
		
		return es[0];
		
	}


	public static void SetDisplay(Element e, string display) {
		
		if (e == null)
			return;
		
		if (e.style == null)
			return;
		
		if (e.style.display != display) {
			e.style.display = display;
		}
	}

	// Handle Object Labels
	public void RemoveObejctLabel(dalvevikStats stats) {

		if (stats == null)
			return;

		System.Guid g = stats.localGUID;

		// Both lists drop the GUID at once, so Cleanup finds nothing to do for it. The DOM node is
		// looked up by id because labelList no longer holds it.
		this.statsList.Remove(g);
		this.labelList.Remove(g);

		string labelKey = "objectLabel_" + g.ToString();
		this.dalvevikGlobal.RemoveCache(labelKey);
		
		// See if our label is already there.
		Element currentLabel = UI.document.getElementById(labelKey);
		if (currentLabel == null)
			return;
		
		this.divLabels.removeChild(currentLabel);

	}

	public void RegisterObjectLabel(dalvevikStats stats) {

		if (stats == null)
			return;

		if (this.divLabels == null) {
			return;
		}

		if (this.statsList == null) {
			return;
		}

		// Find or add the guid to our collection.  Might do this with a less
		// allocation friendly procedure later.  It works for now.
		System.Guid sguid = stats.localGUID;
		
		// Registering the same stats again only refreshes the stats reference; the DOM label is
		// made once per GUID.
		if (!this.statsList.ContainsKey(sguid)) {
			this.statsList.Add(sguid, stats);
		} else {
			this.statsList[sguid] = stats;
		}

		// Add the label to the DOM if we don't have it already.
		if (!this.labelList.ContainsKey(sguid)) {
			
			string labelKey = "objectLabel_" + sguid.ToString();
			
			// Add the element
			PowerUI.Element e = new PowerUI.Element("<div id=\"" + labelKey + "\" />");
			e.className = "objectLabel";
			e["onmousedown"] = "dalvevikUIBuilder.UIHandler";

			// Translate to Center so our mouse picking works.
			e["style"] = "translate:0;";

			// Stuff the label key so we know which one was clicked on.
			e.value = labelKey;
			
			// Add our label
			this.divLabels.AppendNewChild(e);
			
			// Don't loop up again
			this.labelList.Add(sguid,e);
			
		}



	}

	// Update the label in the DOM.  It must already exist. Doing this in DOM space we don't
	// have to worry about culling like we did in the unity gui system.
	void UpdateObjectLabel(dalvevikStats stats, bool forcehide) {

		// Sanity
		if (stats == null)
			return;

		// Get the label
		System.Guid sguid = stats.localGUID;
		// The indexer throws if the GUID is not in labelList; Update only calls this for statsList
		// keys, so RegisterObjectLabel must have added both entries before the next frame.
		Element e = this.labelList[sguid];

		if (e == null) {
			Debug.Log("Label not found!");
			return;
		}

		// Check visibility
		e.value = "objectLabel_" + sguid.ToString();

		if (!stats.labelIsVisible) {
			// Both early exits leave the cached name and position alone, so a label shown again
			// keeps its last text until the name changes.
			SetDisplay(e, "none"); // Optimization if the element is not visible.
			return;
		}

		// Are we hiding the labels?
		if (forcehide) {
			SetDisplay(e, "none"); // Optimization if the element is not visible.
			return;
		}
		
		// Labels are inline so each one takes its own text width inside the labels container.
		SetDisplay(e, "inline");

		// Update the color
		e.style.colorOverlay = stats.labelColor;

		// Update the name
		string key = e.value;
		string newValue = stats.objectName;
		
		// Check and update
		if (dalvevikGlobal.NeedsUpdate(key, newValue)) {
			e.innerHTML = newValue;
		}

		// This is the easiest way to resize and position our label
		int x = (int)stats.labelRect.x;
		int y = (int)stats.labelRect.y; 
		// The label's screen rect is turned into PowerUI world units, and the computed transform
		// is then moved there instead of setting CSS left and top.
		Vector3 v = renderer.PixelToWorldUnit(x,y,0f);
		Debug.Log("x: " + x.ToString() + " y: " + y.ToString() + " renderer.PixelToWorldUnit(x,y,0) = " + v.ToString());

		PowerUI.Css.ComputedStyle cs = e.style.Computed;
		cs.Transform.Translate = v;
		
		// Get changes to the 3D render. This regenerates the HTML mesh.
		cs.RequestTransform();


	}




	// Only use the ship console when it is enabled, initialized and
	// not in warp mode.
	private bool UseShipConsole() {

		if (this.shipConsole == null)
			return false;

		if (!this.shipConsole.enabled)
			return false;

		if (!this.shipConsole.initialized)
			return false;

		if (this.shipConsole.warpMode)
			return false;

		// Ok
		return true;

	}

	// Given a Unity GUI string (with some formatting) return the HTML version
	// so we can use it in our UI Builder.
	public static string UnityToHtml(string unityGuiString) {
		// Only these exact lowercase colour tags are converted. Any other colour tag stays
		// unchanged, while every closing tag still becomes </span>.
		string s = unityGuiString.Replace("</color>", "</span>");
		s = s.Replace("<color=#ffffff>","<span style=\"color:#ffffff;\">");
		s = s.Replace("<color=#888888>","<span style=\"color:#888888;\">");
		s = s.Replace("<color=#666666>","<span style=\"color:#666666;\">");
		s = s.Replace("<color=#444444>","<span style=\"color:#444444;\">");
		s = s.Replace("<color=#00c6ff>","<span style=\"color:#00c6ff;\">");
		s = s.Replace("<color=#ff0000>","<span style=\"color:#ff0000;\">");
		s = s.Replace("<color=#ffff00>","<span style=\"color:#ffff00;\">");
		s = s.Replace("<color=#00ff00>","<span style=\"color:#00ff00;\">");
		
		
		s = s.Replace("<color=#aa0000>","<span style=\"color:#aa0000;\">");
		s = s.Replace("<color=#00aa00>","<span style=\"color:#00aa00;\">");
		s = s.Replace("<color=#aaaa00>","<span style=\"color:#aaaa00;\">");
		s = s.Replace("<color=#aa00aa>","<span style=\"color:#aa00aa;\">");
		
		return s;
	}

	// Simple graphical button
	public static string Button(Rect r, string image, Color imageColor, string text, string textStyle) {
		
		// Setup our Html
		string html = string.Empty;
		
		// Background
		html += Image(r, image, imageColor);
		
		// Text, covering almost all of the button
		html += DivFromRect(r, "text-align:center;vertical-align:center;" + textStyle);
		html += text;
		html += "</div>";
		
		return html;
		
	}

	public static string Image(Rect r, string image, Color c) {

		string style = "color-overlay:" + UIHelper.ColorToHex(c) + ";";
		// Opacity is only written for translucent colours. An alpha of 0.5 gives "opacity:0.50;".
		if (c.a != 1f) {
			style += "opacity:" + c.a.ToString("0.00") + ";";
		}
		return Image(r, image, style);

	}

	public static string ImageInline(Rect r, string image, string extraStyle) {
		
		string html = string.Empty;
		
		// Image
		html += "<img src=\"" + image + "\"";
		html += " style=\"width:" + ((int)r.width).ToString() + "px;height:" + ((int)r.height).ToString() + "px;";
		html += extraStyle + "\" />";
		
		return html;
		
	}

	// Image inside a positioned div
	public static string Image(Rect r, string image, string extraStyle) {
		
		// Setup our Html
		string html = string.Empty;
		
		html += DivFromRect(r, string.Empty);
		
		// Image
		html += "<img src=\"" + image + "\"";
		html += " style=\"width:" + ((int)r.width).ToString() + "px;height:" + ((int)r.height).ToString() + "px;";
		html += extraStyle + "\" />";
		html += "</div>";
		
		return html;
		
	}

	// Make an Html style from Rect and extraStyle
	public static string DivFromRect(Rect r, string extraStyle) {
		return DivFromRect(r, string.Empty, extraStyle);
	}

	public static string DivFromRect(Rect r, string cssClass, string extraStyle) {
		
		string html = "<div ";
		if (cssClass != string.Empty) {
			html += "class=\"" + cssClass + "\" ";
		}
		// The rect is placed with fixed positioning, and its fractional parts are truncated; x =
		// 10.7 becomes "left:10px".
		html += "style=\"position:fixed;";
		html += "left:" + ((int)r.x).ToString() + "px;";
		html += "top:" + ((int)r.y).ToString() + "px;";
		html += "width:" + ((int)r.width).ToString() + "px;";
		html += "height:" + ((int)r.height).ToString() + "px;";
		
		// Other style information
		if (extraStyle != string.Empty) {
			html += extraStyle;
		}
		
		html += "\">";
		
		return html;
		
	}

}
