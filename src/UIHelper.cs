/*
 * Supplies a persistent immediate-mode GUI toolkit: scaled GUIStyles and 1x1 fill textures, tinted
 * button helpers, modal messages, a virtual thumb joystick, string translation and color
 * conversions. Awake or GetSceneUIHelper resolves the UI scale, and Initialize then builds every
 * style from the assigned fonts and textures; UpdateScale rebuilds them when the scale changes.
 * Text goes through LanguageFilter by way of the GUI wrapper methods. Most buttons pair a GUI
 * click with CheckOnMouseDown, which maps the last layout rect into screen space and tests touches
 * or the mouse during Repaint, under a lockout timer that Update counts down. ThumbControl sets
 * joyStickRect each frame, and the Process...ToThumbControl methods read it to turn pointer
 * positions into normalized stick deflection.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;

/// <summary>
/// Lives on the UIController object and survives scene loads. Overlay, ThumbControl and
/// ProcessInputToThumbControl read options without a null check, so SetOptions must be called
/// before any of them.
/// </summary>
public class UIHelper : MonoBehaviour
{
	/// <summary>
	/// Scene UI builder, fetched in Initialize. PressedButtonID asks it whether a text box has
	/// focus, so that typing does not fire hardware button IDs.
	/// </summary>
	private dalvevikUIBuilder uiBuilder;
	private dalvevikGlobalVariables dalvevikGlobal;
	private dalvevikOptions options;
	private dalvevikJoystick joystick;
	private dalvevikChat chat;
	public bool useBuilder = true;
	public bool useBuilderLabels;
	/// <summary>
	/// Prefab cloned by BuildLabel under UICanvas. It must carry a RectTransform and a
	/// dalvevikUITextLabelController, because BuildLabel fetches both without checking.
	/// </summary>
	public GameObject UITextLabel;
	/// <summary>
	/// Inspector-assigned artwork. Most entries come in pairs, and ChooseTexture picks the Sm
	/// variant whenever yScale is not exactly 1. Initialize reads the width and height of several
	/// big variants to size styles, so those fields must be assigned before it runs.
	/// </summary>
	public Texture2D roundedRectOn;
	public Texture2D roundedRectBlackOn;
	public Texture2D roundRectGrid;
	public Texture2D sideObjectList;
	public Texture2D sideSplit;
	public Texture2D sideSplitMedium;
	public Texture2D sideSplitTallR;
	public Texture2D circleOn;
	public Texture2D circleOff;
	public Texture2D circleOnMap;
	public Texture2D buttonOn;
	public Texture2D buttonOnSm;
	public Texture2D buttonFill;
	public Texture2D buttonFillSm;
	public Texture2D buttonOff;
	public Texture2D buttonOffSm;
	public Texture2D buttonOffSquared;
	public Texture2D buttonOffSquaredSm;
	public Texture2D buttonOffSquaredMedium;
	public Texture2D buttonOffSquaredMediumSm;
	public Texture2D leftButtonOffSquared;
	public Texture2D leftButtonOffSquaredSm;
	public Texture2D leftButtonOffSquaredMedium;
	public Texture2D leftButtonOffSquaredMediumSm;
	public Texture2D buttonOffMed;
	public Texture2D buttonOffMedSm;
	public Texture2D buttonMediumOff;
	public Texture2D buttonMediumOffSm;
	public Texture2D buttonMediumOffSquared;
	public Texture2D buttonMediumOffSquaredSm;
	public Texture2D leftButtonMediumOffSquared;
	public Texture2D leftButtonMediumOffSquaredSm;
	public Texture2D buttonMediumOn;
	public Texture2D buttonMediumOnSm;
	public Texture2D buttonMediumFill;
	public Texture2D buttonMediumFillSm;
	public Texture2D buttonMediumSquaredFill;
	public Texture2D buttonMediumSquaredFillSm;
	public Texture2D leftButtonMediumSquaredFill;
	public Texture2D leftButtonMediumSquaredFillSm;
	public Texture2D buttonSmallOn;
	public Texture2D buttonSmallOnSm;
	public Texture2D buttonSmallOff;
	public Texture2D buttonSmallOffSm;
	public Texture2D buttonSmallFill;
	public Texture2D buttonSmallFillSm;

	public Texture2D thumbJoyStick;
	public Texture2D thumbJoyStickSm;
	public Texture2D thumbJoyStickThumb;
	public Texture2D thumbJoyStickThumbSm;
	public Texture2D thrust;
	public Texture2D thrustSm;
	public Texture2D arrow;
	/// <summary>
	/// Indexed by button ID in DrawButtonID and DrawOuyaButton, as ouyaButs is in ComboInfoButton.
	/// A button ID past the end of the array throws there.
	/// </summary>
	public Texture2D[] ouyaIcons;
	public Texture2D ouyaHelmLayout;
	public Texture2D ouyaSideSplit;
	public Texture2D ouyaInfo;
	public Texture2D ouyaOptionsMenu;
	public Texture2D[] ouyaButs;
	/// <summary>
	/// Each Color is paired with a hex string for rich-text tags. For blue, 0.78 * 255 = 198.9
	/// truncates to 198, which is c6 in hex, so the pair agrees at "#00c6ff". GetConsoleColor
	/// returns colorBlueHex for Science.
	/// </summary>
	public Color colorBlue = new Color(0.000f, 0.780f, 1.000f);
	public string colorBlueHex = "#00c6ff";
	public Color colorRed = new Color(1.000f, 0.000f, 0.000f, 1.000f);
	public string colorRedHex = "#ff0000";
	public Color colorGreen = new Color(0.000f, 1.000f, 0.000f, 1.000f);
	public string colorGreenHex = "#00ff00";
	public Color colorPurple = new Color(0.66f, 0.00f, 0.50f, 1.0f);
	public string colorPurpleHex = "#A80080";
	public Color colorYellow = new Color(1.000f, 1.000f, 0.000f, 1.000f);
	public string colorYellowHex = "#ffff00";
	public Color colorCaptain = new Color(0.000f, 0.780f, 1.000f);
	public Color colorHelm = new Color(0.000f, 0.780f, 1.000f);
	public Color colorTactical = new Color(1.000f, 0.000f, 0.000f);
	public Color colorEngineering = new Color(0.000f, 0.780f, 1.000f);
	public Color colorScience = new Color(0.000f, 0.780f, 1.000f);
	public Color colorViewScreen = new Color(0.000f, 0.780f, 1.000f);

	/// <summary>
	/// Every style that Initialize builds takes one of these two fonts, so both must be assigned
	/// before it runs.
	/// </summary>
	public Font font;
	public Font fontBold;

	/// <summary>
	/// Initialize replaces each of these styles with a new object on every run. Code that holds a
	/// style in a local variable across an UpdateScale call keeps the old sizes.
	/// </summary>
	public GUIStyle almostLargeHeading;
	public GUIStyle nearlyAlmostLargeHeading;
	public GUIStyle largeHeading;
	public GUIStyle normalHeading;
	public GUIStyle mediumHeading;
	public GUIStyle mediumHeadingGrayScale;
	public GUIStyle smallHeadingGrayScale;
	public GUIStyle smallHeading;
	public GUIStyle smallHeadingCentered;
	public GUIStyle mediumButton;
	public GUIStyle wideButton;
	public GUIStyle wideButtonOff;
	public GUIStyle smallButtonOff;
	public GUIStyle smallButtonOn;
	public GUIStyle superSmallButtonOff;
	public GUIStyle superSmallButtonOffWide;
	public GUIStyle superSmallButtonFade;
	public GUIStyle superSmallButtonOn;
	public GUIStyle superSmallButtonOnWide;
	public GUIStyle mainTitle;
	public GUIStyle promptText;
	public GUIStyle largeTextField;
	public GUIStyle smallTextField;
	public GUIStyle normalText;
	public GUIStyle normalTextCentered;
	public GUIStyle normalTextCenteredHoriz;

	public GUIStyle normalTextRegular;
	public GUIStyle normalTextRegularOffset;
	public GUIStyle normalTextRegularRight;
	public GUIStyle normalTextRegularCentered;
	public GUIStyle normalTextRegularWrap;
	public GUIStyle smallTextList;
	public GUIStyle smallTextListUL;
	public GUIStyle smallTextListCentered;

	public GUIStyle chatText; 
	public GUIStyle chatStyle;
	public GUIStyle smallText;
	public GUIStyle smallTextWrap;
	public GUIStyle smallTextAlignedRight;
	public GUIStyle smallTextAlignedBottomLeft;
	public GUIStyle smallTextOffsetForButtonUpper;
	public GUIStyle smallTextOffsetForButtonUpperNotCentered;
	public GUIStyle smallTextCentered;
	public GUIStyle smallTextCenteredTop;
	public GUIStyle medText;
	public GUIStyle superSmallText;
	public GUIStyle superSmallTextButton;
	public GUIStyle superSmallTextCentered;
	public GUIStyle superSmallTextCenteredButton;
	public GUIStyle adjustedSmallText;
	public GUIStyle adjustedSmallTextCentered;
	public GUIStyle squaredComboInfo;
	public GUIStyle squaredComboInfoPadded;
	public GUIStyle squaredComboInfoMedium;
	public GUIStyle squaredComboButton;
	public GUIStyle squaredComboButtonDisabled;
	public GUIStyle squaredComboInfoLeft;
	public GUIStyle squaredComboInfoMediumLeft;
	public GUIStyle squaredComboButtonLeft;
	public GUIStyle squaredComboButtonDisabledLeft;
	public GUIStyle toggleLeft;
	public GUIStyle toggleRight;
	public GUIStyle textButton;

	/// <summary>
	/// Initialize overwrites blackTex through blueTex with freshly made 1x1 textures. grayScale and
	/// grayScaleUpDown are not created here and must come from the inspector.
	/// </summary>
	public Texture2D blackTex;
	public Texture2D whiteTex;
	public Texture2D transTex;
	public Texture2D mediumGrey;
	public Texture2D lightGrey;
	public Texture2D grey9;
	public Texture2D darkGrey;
	public Texture2D veryDarkGrey;
	public Texture2D blueTex;
	public Texture2D grayScale;
	public Texture2D grayScaleUpDown;

	/// <summary>
	/// Both flags count toward Overlay. DisplayConsoleSwitchesPopup clears displayConsolePopup when
	/// its Cancel fires.
	/// </summary>
	public bool displayConsolePopup;
	public bool displayConfigAbilitiesPopup;

	private GameObject UICanvas;
	private Canvas canvas;
	/// <summary>
	/// Index into adjustFloats. It must stay within 0 to 4, or SetMasterMargins throws.
	/// </summary>
	public int TVAdjust;

	/// <summary>
	/// Maps trimmed English strings to translations. LoadTranslation fills it, and it is ignored
	/// while language is "en".
	/// </summary>
	private Dictionary<string, string> translator;
	public bool dumpWordsList;

	/// <summary>
	/// Printed by Update when dumpWordsList is set, each entry followed by a pipe, the same
	/// left-hand shape that LoadTranslation parses.
	/// </summary>
	private List<string> wordsList = new List<string>();
	private List<string> tagWordsList = new List<string>();
	public string language = "en";

	/// <summary>
	/// Pixel margins recomputed by SetMasterMargins, once on the first Update and then every
	/// periodicUpdate seconds.
	/// </summary>
	public int masterMarginLeft;
	public int masterMarginRight;
	public int masterMarginTop;
	public int masterMarginBottom;
	/// <summary>
	/// Screen fraction taken off per axis, split evenly between the two sides. Index 4 gives 0.10,
	/// so a 1920x1080 screen gets 96-pixel left and right margins and 54-pixel top and bottom
	/// margins.
	/// </summary>
	private float[] adjustFloats = new float[] { 0.00f, .02f, .05f, .07f, .10f };
	/// <summary>
	/// Tint applied by Toggle to the side that does not match the current value.
	/// </summary>
	private Color toggleOff = new Color(0.4f, 0.4f, 0.4f, 1.0f);
	/// <summary>
	/// Kept equal by UpdateScale. Both multiply design sizes, so 0.5 halves every style dimension.
	/// </summary>
	private float xScale = 1.0f;
	private float yScale = 1.0f;

	/// <summary>
	/// Lockout in seconds after a pointer hit. While onMouseDownDelayLeft is above zero,
	/// CheckOnMouseDown rejects new hits unless its caller passes useMouseDelay false.
	/// </summary>
	private float onMouseDownDelay = 1.0f;
	private float onMouseDownDelayLeft;
	/// <summary>
	/// Seconds between PeriodicUpdate calls. periodicUpdateLeft starts at 0, so the first Update
	/// already computes the margins.
	/// </summary>
	private float periodicUpdate = 10.0f;
	private float periodicUpdateLeft;
	/// <summary>
	/// Upper bound for tempMessageTimeLeft. SetTempMessage may pass more, but Update's clamp cuts
	/// it back to this on the next frame.
	/// </summary>
	private float tempMessageTime = 30.0f;
	private float tempMessageTimeLeft;
	private string tempMessage = string.Empty;
	/// <summary>
	/// Screen-space rect of the last control tested by the layout form of CheckOnMouseDown.
	/// </summary>
	private Rect lastCheckRect;
	/// <summary>
	/// CheckOnMouseDown stores the layout-local rect here, while BlueButtonRepeat stores a
	/// container-offset one. DrawButtonID and DrawOuyaButton place their icons relative to
	/// whichever was written last.
	/// </summary>
	public Rect lastRect;
	private Rect cameraRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
	private Rect fullCameraRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
	/// <summary>
	/// Set each frame by ThumbControl. The fudge rect is the same rect grown 200 * xScale on every
	/// side and serves as the touch catch area.
	/// </summary>
	public Rect joyStickRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
	public Rect joyStickRectFudge = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
	/// <summary>
	/// A width of 2 or less, such as the 1x1 default, means no override, and ThumbControl computes
	/// its own placement.
	/// </summary>
	private Rect overrideJoystickRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
	public float masterTopOffset = 0.0f;
	private bool lastValue = false;
	/// <summary>
	/// Minimum seconds between menu steps in HandleJoystick, counted down by Update.
	/// </summary>
	private float joystickDelay = 0.25f;
	private float joystickDelayLeft;

	/// <summary>
	/// Control names in joystick navigation order, with Close last. DisplayConsoleSwitchesPopup
	/// swaps in one of the fixed lists below according to the interface type.
	/// </summary>
	public string[] consolePopupList = { "btnConsolePopupCaptain", "btnConsolePopupHelm", "btnConsolePopupTactical", "btnConsolePopupEngineering", "btnConsolePopupScience", "btnConsolePopupClose" };
	private string[] consolePopupListSolo = { "btnConsolePopupCaptain", "btnConsolePopupClose" };
	private string[] consolePopupListDuet = { "btnConsolePopupCaptain", "btnConsolePopupTactical", "btnConsolePopupClose" };
	private string[] consolePopupListTrio = { "btnConsolePopupCaptain", "btnConsolePopupEngineering", "btnConsolePopupScience", "btnConsolePopupClose" };
	private string[] consolePopupListQuartet = { "btnConsolePopupCaptain", "btnConsolePopupHelm", "btnConsolePopupTactical", "btnConsolePopupEngineering", "btnConsolePopupClose" };
	private string[] consolePopupListQuartet2 = { "btnConsolePopupCaptain", "btnConsolePopupHelm", "btnConsolePopupTactical", "btnConsolePopupScience", "btnConsolePopupClose" };
	private string[] consolePopupListQuintet = { "btnConsolePopupCaptain", "btnConsolePopupHelm", "btnConsolePopupTactical", "btnConsolePopupEngineering", "btnConsolePopupScience", "btnConsolePopupClose" };
	/// <summary>
	/// Focused entry of consolePopupList. It is reset to 0 when it falls out of range after a list
	/// swap.
	/// </summary>
	public int consolePopupListIndex;

	/// <summary>
	/// Palette returned by TagColor.
	/// </summary>
	private static Color orange = new Color(1.000f, 0.500f, 0.000f, 1.000f);
	private static Color purple = new Color(0.50f, 0.00f, 1.000f, 1.000f);
	private static Color yellow = new Color(1.000f, 1.000f, 0.000f, 1.000f);
	private static Color red = new Color(1.000f, 0.000f, 0.000f, 1.000f);
	private static Color green = new Color(0.000f, 1.000f, 0.000f, 1.000f);

	/// <summary>
	/// The object persists across scenes. The scale is resolved before Initialize, so the styles
	/// are built at the right size.
	/// </summary>
	void Awake()
	{
		DontDestroyOnLoad(this.gameObject);
		Debug.Log("Screen: " + Screen.currentResolution.width.ToString() + "x" + Screen.currentResolution.height.ToString());
		Debug.Log("Window: " + Screen.width.ToString() + "x" + Screen.height.ToString());

		// -1 means no stored choice, and UpdateScale treats it as automatic.
		float scaleFactor = PlayerPrefs.GetFloat("scaleFactor", -1.0f);
		UpdateScale(scaleFactor);

		// When UpdateScale resolved to 0.5 it already ran Initialize, so this call is skipped. At
		// 1.0, yScale did not change, and Initialize runs here instead.
		if (!initialized) Initialize();
	}

	/// <summary>
	/// Matching is by lower-cased prefix, so "RedLeader" gives "#aa0000". Names starting with ship
	/// or human, and anything unmatched, give white.
	/// </summary>
	public static string GetWordColor(string c)
	{
		string lc = c.ToLower();

		if (lc.StartsWith("white")
		    || lc.StartsWith("ship")
		    || lc.StartsWith("human")
		    ) return "#ffffff";

		if (lc.StartsWith("yellow"))
			return "#aaaa00";

		if (lc.StartsWith("red"))
			return "#aa0000";

		if (lc.StartsWith("green"))
			return "#00aa00";

		if (lc.StartsWith("blue"))
			return "#00c6ff";

		return "#ffffff";
	}

	/// <summary>
	/// Needs an exact lower-cased match: "Helm" gives "#aaaa00", while "helm2" falls through to
	/// white.
	/// </summary>
	public static string GetConsoleColor(string c)
	{
		string lc = c.ToLower();

		if (lc == "captain")
			return "#ffffff";

		if (lc == "helm")
			return "#aaaa00";

		if (lc == "tactical")
			return "#aa0000";

		if (lc == "engineering")
			return "#00aa00";

		if (lc == "science")
			return "#00c6ff";

		return "#ffffff";
	}

	/// <summary>
	/// Science follows colorBlueHex, so an inspector change to that field shows here. Both
	/// viewscreen types share one value.
	/// </summary>
	public string GetConsoleColor(ShipConsole.ConsoleType c)
	{
		if (c == ShipConsole.ConsoleType.Captain) return "#ffffff";
		if (c == ShipConsole.ConsoleType.Helm) return "#aaaa00";
		if (c == ShipConsole.ConsoleType.Tactical) return "#aa0000";
		if (c == ShipConsole.ConsoleType.Engineering) return "#00aa00";
		if (c == ShipConsole.ConsoleType.Science) return colorBlueHex;
		if (c == ShipConsole.ConsoleType.Viewscreen) return "#aa00aa";
		if (c == ShipConsole.ConsoleType.BackViewscreen) return "#aa00aa";

		return "#ffffff";
	}

	/// <summary>
	/// Looks up the object by its plain name and then by its clone name. Only if both fail does it
	/// instantiate the resource prefab and mark it persistent.
	/// </summary>
	public static UIHelper GetSceneUIHelper()
	{
		GameObject o = GameObject.Find("UIController");
		if (o == null) o = GameObject.Find("UIController(Clone)");
		if (o == null)
		{
			o = (GameObject)Instantiate(Resources.Load(dalvevikGlobalVariables.resourceUIController));
			DontDestroyOnLoad(o);
		}

		// Returns null if the object has no UIHelper. Otherwise CheckInitialized guarantees the
		// styles exist even when the caller gets here before Awake has finished.
		UIHelper uIHelper = o.GetComponent<UIHelper>();
		if (uIHelper != null)
		{
			uIHelper.CheckInitialized();
		}

		return uIHelper;
	}

	/// <summary>
	/// Idempotent guard, so repeated calls cost only the flag check.
	/// </summary>
	public void CheckInitialized()
	{
		if (initialized) return;

		Initialize();
	}

	/// <summary>
	/// Builds all shared state. It fetches the scene singletons, loads the language and TV margin
	/// choice, makes the 1x1 fill textures, and then builds the styles. Derived styles use the
	/// GUIStyle copy constructor, so each base style must be complete before it is copied;
	/// reordering the blocks would copy stale or empty values. UpdateScale runs it again when the
	/// scale changes.
	/// </summary>
	private void Initialize()
	{
		dalvevikGlobal = dalvevikGlobalVariables.GetSceneGlobalVariables();
		uiBuilder = dalvevikUIBuilder.GetSceneUIBuilder();
		// Requires a direct child named UICanvas. BuildLabel parents new labels under it and uses
		// its Canvas.
		UICanvas = transform.FindChild("UICanvas").gameObject;
		canvas = UICanvas.GetComponent<Canvas>();
		joystick = dalvevikJoystick.GetSceneJoyStick();
		chat = dalvevikChat.GetSceneChat();

		TVAdjust = 0;
		int defaultAdjustTV = 0;
		// The language is loaded before any style is built, so translations are ready for the
		// first OnGUI.
		language = PlayerPrefs.GetString("language", "en");
		LoadTranslation();

		// Only IsOUYA changes the default TV adjustment, to 4 (10% of the screen). A stored
		// adjustForTV value takes precedence either way.
		if (dalvevikGlobalVariables.IsOUYA()) defaultAdjustTV = 4;
		TVAdjust = PlayerPrefs.GetInt("adjustForTV", defaultAdjustTV);

		// One-pixel ARG32 fills used as flat backgrounds. Apply uploads the pixel; without it the
		// texture would not show the colour set here.
		blackTex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		Color c1 = Color.black;
		c1.a = 1.0f;
		blackTex.SetPixel(0, 0, c1);
		blackTex.Apply();

		whiteTex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		c1 = Color.white;
		c1.a = 1.0f;
		whiteTex.SetPixel(0, 0, c1);
		whiteTex.Apply();

		transTex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		c1 = Color.black;
		c1.a = 0.0f;
		transTex.SetPixel(0, 0, c1);
		transTex.Apply();

		darkGrey = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		c1 = new Color(0.2f, 0.2f, 0.2f, 1.0f);
		darkGrey.SetPixel(0, 0, c1);
		darkGrey.Apply();

		mediumGrey = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		c1 = new Color(0.5f, 0.5f, 0.5f, 1.0f);
		mediumGrey.SetPixel(0, 0, c1);
		mediumGrey.Apply();

		lightGrey = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		c1 = new Color(0.7f, 0.7f, 0.7f, 1.0f);
		lightGrey.SetPixel(0, 0, c1);
		lightGrey.Apply();

		grey9 = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		c1 = new Color(0.9f, 0.9f, 0.9f, 1.0f);
		grey9.SetPixel(0, 0, c1);
		grey9.Apply();

		veryDarkGrey = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		c1 = new Color(0.1f, 0.1f, 0.1f, 1.0f);
		veryDarkGrey.SetPixel(0, 0, c1);
		veryDarkGrey.Apply();

		blueTex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		c1 = new Color(0f, 0.78f, 1f);
		blueTex.SetPixel(0, 0, c1);
		blueTex.Apply();

		// Font sizes are design pixel sizes times yScale, truncated by ScaleFont. At yScale 0.5,
		// 240 becomes 120.
		mainTitle = new GUIStyle();
		mainTitle.font = fontBold;
		mainTitle.fontSize = ScaleFont(240 * yScale);
		mainTitle.normal.textColor = Color.white;

		normalText = new GUIStyle();
		normalText.font = fontBold;
		normalText.fontSize = ScaleFont(48 * yScale);
		normalText.normal.textColor = Color.white;

		// Copies normalText, including its font, size and colour, and changes only the alignment.
		// normalText must therefore be fully set first.
		normalTextCentered = new GUIStyle(normalText);
		normalTextCentered.alignment = TextAnchor.MiddleCenter;

		normalTextCenteredHoriz = new GUIStyle(normalText);
		normalTextCenteredHoriz.alignment = TextAnchor.UpperCenter;

		normalTextRegular = new GUIStyle();
		normalTextRegular.font = font;
		normalTextRegular.fontSize = ScaleFont(48 * yScale);
		normalTextRegular.normal.textColor = Color.white;

		normalTextRegularOffset = new GUIStyle(normalTextRegular);
		// Pushes text 20 design pixels down (10 at half scale) without changing the style's rect.
		normalTextRegularOffset.contentOffset = new Vector2(0.0f, 20.0f * yScale);

		normalTextRegularWrap = new GUIStyle(normalTextRegular);
		normalTextRegularWrap.wordWrap = true;

		normalTextRegularCentered = new GUIStyle(normalTextRegular);
		normalTextRegularCentered.alignment = TextAnchor.MiddleCenter;

		normalTextRegularRight = new GUIStyle(normalTextRegular);
		normalTextRegularRight.alignment = TextAnchor.MiddleRight;

		chatText = new GUIStyle();
		chatText.font = fontBold;
		chatText.fontSize = ScaleFont(30 * yScale);
		chatText.normal.textColor = Color.white;

		smallText = new GUIStyle();
		smallText.font = fontBold;
		smallText.fontSize = ScaleFont(36 * yScale);
		smallText.normal.textColor = Color.white;

		smallTextWrap = new GUIStyle(smallText);
		smallTextWrap.wordWrap = true;

		smallTextAlignedRight = new GUIStyle(smallText);
		smallTextAlignedRight.alignment = TextAnchor.UpperRight;

		smallTextAlignedBottomLeft = new GUIStyle(smallText);
		smallTextAlignedBottomLeft.alignment = TextAnchor.LowerLeft;
		smallTextAlignedBottomLeft.wordWrap = true;

		smallTextCentered = new GUIStyle(smallText);
		smallTextCentered.alignment = TextAnchor.MiddleCenter;

		smallTextCenteredTop = new GUIStyle(smallText);
		smallTextCenteredTop.alignment = TextAnchor.UpperCenter;

		smallTextList = new GUIStyle(smallText);
		smallTextList.font = fontBold;
		smallTextList.fontSize = ScaleFont(40 * yScale);
		smallTextList.alignment = TextAnchor.MiddleLeft;

		smallTextListUL = new GUIStyle(smallTextList);
		smallTextListUL.alignment = TextAnchor.UpperLeft;

		smallTextListCentered = new GUIStyle(smallTextList);
		smallTextListCentered.font = font;
		smallTextListCentered.fontSize = ScaleFont(40 * yScale);
		smallTextListCentered.alignment = TextAnchor.MiddleCenter;

		superSmallText = new GUIStyle();
		superSmallText.font = font;
		superSmallText.fontSize = ScaleFont(36 * yScale);
		superSmallText.normal.textColor = Color.white;

		superSmallTextCentered = new GUIStyle(superSmallText);
		superSmallTextCentered.alignment = TextAnchor.MiddleCenter;

		superSmallTextCenteredButton = new GUIStyle(superSmallTextCentered);
		superSmallTextCenteredButton.font = fontBold;
		superSmallTextCenteredButton.fontSize = ScaleFont(36 * yScale);
		superSmallTextCenteredButton.normal.textColor = new Color(0.6f, 0.6f, 0.6f, 1.0f);
		superSmallTextCenteredButton.normal.background = transTex;
		superSmallTextCenteredButton.hover.textColor = Color.white;
		superSmallTextCenteredButton.hover.background = transTex;
		superSmallTextCenteredButton.stretchWidth = false;

		superSmallTextButton = new GUIStyle(superSmallTextCenteredButton);
		superSmallTextButton.alignment = TextAnchor.UpperLeft;

		chatStyle = new GUIStyle(smallText);
		chatStyle.wordWrap = true;

		medText = new GUIStyle();
		medText.font = fontBold;
		medText.fontSize = ScaleFont(40 * yScale);
		medText.normal.textColor = Color.white;

		promptText = new GUIStyle();
		promptText.font = font;
		promptText.fontSize = ScaleFont(60 * yScale);
		promptText.normal.textColor = Color.white;
		promptText.contentOffset = new Vector2(0.0f, 8 * yScale);

		largeTextField = new GUIStyle();
		largeTextField.font = font;
		largeTextField.fontSize = ScaleFont(60 * yScale);
		largeTextField.normal.textColor = Color.white;
		largeTextField.normal.background = roundRectGrid;
		// Fixed height with padding on both sides, and Clip, so long input stays inside the
		// rounded grid background.
		largeTextField.fixedHeight = 80 * yScale;
		largeTextField.alignment = TextAnchor.MiddleCenter;
		largeTextField.padding.left = (int)(16 * xScale);
		largeTextField.padding.right = largeTextField.padding.left;
		largeTextField.clipping = TextClipping.Clip;

		smallTextField = new GUIStyle();
		smallTextField.font = font;
		smallTextField.fontSize = ScaleFont(32 * yScale);
		smallTextField.normal.textColor = Color.white;
		smallTextField.normal.background = roundRectGrid;
		smallTextField.fixedHeight = 50 * yScale;
		smallTextField.fixedWidth = 400 * xScale;
		smallTextField.clipping = TextClipping.Clip;
		smallTextField.alignment = TextAnchor.MiddleCenter;
		smallTextField.padding.left = (int)(16 * xScale);
		smallTextField.padding.right = largeTextField.padding.left;

		almostLargeHeading = new GUIStyle();
		almostLargeHeading.font = fontBold;
		almostLargeHeading.fontSize = ScaleFont(96 * yScale);
		almostLargeHeading.normal.textColor = Color.white;

		nearlyAlmostLargeHeading = new GUIStyle();
		nearlyAlmostLargeHeading.font = fontBold;
		nearlyAlmostLargeHeading.fontSize = ScaleFont(80 * yScale);
		nearlyAlmostLargeHeading.normal.textColor = Color.white;

		largeHeading = new GUIStyle();
		largeHeading.font = fontBold;
		largeHeading.fontSize = ScaleFont(120 * yScale);
		largeHeading.normal.textColor = Color.white;

		normalHeading = new GUIStyle();
		normalHeading.font = fontBold;
		normalHeading.fontSize = ScaleFont(48 * yScale);
		normalHeading.normal.textColor = Color.white;

		mediumHeading = new GUIStyle();
		mediumHeading.font = fontBold;
		mediumHeading.fontSize = ScaleFont(72 * yScale);
		mediumHeading.normal.textColor = Color.white;
		mediumHeading.margin.bottom = (int)(4 * yScale);

		mediumHeadingGrayScale = new GUIStyle(mediumHeading);
		// Uses the inspector's grayScaleUpDown as its background, so it must be assigned for this
		// style to show one.
		mediumHeadingGrayScale.normal.background = grayScaleUpDown;
		mediumHeadingGrayScale.padding.top = (int)(4 * yScale);
		mediumHeadingGrayScale.padding.bottom = mediumHeadingGrayScale.padding.top;

		smallHeadingGrayScale = new GUIStyle(mediumHeadingGrayScale);
		smallHeadingGrayScale.font = fontBold;
		smallHeadingGrayScale.fontSize = ScaleFont(48 * yScale);

		smallHeading = new GUIStyle(mediumHeading);
		smallHeading.font = fontBold;
		smallHeading.fontSize = ScaleFont(60 * yScale);

		smallHeadingCentered = new GUIStyle(smallHeading);
		smallHeadingCentered.alignment = TextAnchor.MiddleCenter;

		squaredComboInfo = new GUIStyle();
		squaredComboInfo.font = fontBold;
		squaredComboInfo.fontSize = ScaleFont(60 * yScale);
		squaredComboInfo.normal.textColor = Color.white;
		squaredComboInfo.alignment = TextAnchor.MiddleCenter;
		// The background may be the small texture, but the fixed size always comes from the big
		// texture times the scale. A 600-pixel-wide big texture at xScale 0.5 yields a 300-pixel
		// style.
		squaredComboInfo.normal.background = ChooseTexture(buttonOffSquared, buttonOffSquaredSm);
		squaredComboInfo.fixedWidth = buttonOffSquared.width * xScale;
		squaredComboInfo.fixedHeight = buttonOffSquared.height * yScale;

		squaredComboInfoPadded = new GUIStyle(squaredComboInfo);
		// Shifts the label 34 design pixels right, leaving room for the button icon that
		// ComboInfoButton puts behind it.
		squaredComboInfoPadded.contentOffset = new Vector2(34.0f * xScale, 0.0f);

		squaredComboInfoLeft = new GUIStyle(squaredComboInfo);
		squaredComboInfoLeft.normal.background = ChooseTexture(leftButtonOffSquared, leftButtonOffSquaredSm);

		squaredComboInfoMedium = new GUIStyle(squaredComboInfo);
		squaredComboInfoMedium.normal.background = ChooseTexture(buttonOffSquaredMedium, buttonOffSquaredMediumSm);
		squaredComboInfoMedium.fixedWidth = buttonOffSquaredMedium.width * xScale;
		squaredComboInfoMedium.fixedHeight = buttonOffSquaredMedium.height * yScale;

		squaredComboInfoMediumLeft = new GUIStyle(squaredComboInfoMedium);
		squaredComboInfoMediumLeft.normal.background = ChooseTexture(leftButtonOffSquaredMedium, leftButtonOffSquaredMediumSm);

		// Both ChooseTexture arguments are the small texture, so toggles use it at every scale,
		// and the fixed size is the small texture's size times the scale.
		toggleLeft = new GUIStyle(squaredComboInfoMedium);
		toggleLeft.font = fontBold;
		toggleLeft.fontSize = ScaleFont(30 * yScale);
		toggleLeft.normal.background = ChooseTexture(leftButtonMediumOffSquaredSm, leftButtonMediumOffSquaredSm);
		toggleLeft.fixedWidth = leftButtonMediumOffSquaredSm.width * xScale;
		toggleLeft.fixedHeight = leftButtonMediumOffSquaredSm.height * yScale;

		toggleRight = new GUIStyle(toggleLeft);
		toggleRight.normal.background = ChooseTexture(buttonMediumOffSquaredSm, buttonMediumOffSquaredSm);

		wideButton = new GUIStyle();
		wideButton.font = fontBold;
		wideButton.fontSize = ScaleFont(60 * yScale);
		wideButton.alignment = TextAnchor.MiddleCenter;

		// Outline texture when idle, filled texture on hover and press. Text turns black while
		// pressed, to contrast with the fill.
		wideButton.normal.background = ChooseTexture(buttonOn, buttonOnSm);
		wideButton.normal.textColor = Color.white;

		wideButton.hover.background = ChooseTexture(buttonFill, buttonFillSm);
		wideButton.hover.textColor = Color.white;

		wideButton.active.background = ChooseTexture(buttonFill, buttonFillSm);
		wideButton.active.textColor = Color.black;

		wideButton.fixedWidth = buttonFill.width * xScale;
		wideButton.fixedHeight = buttonFill.height * yScale;

		wideButtonOff = new GUIStyle(wideButton);
		wideButtonOff.normal.background = ChooseTexture(buttonOff, buttonOffSm);
		wideButtonOff.normal.textColor = Color.white;
		wideButtonOff.hover.textColor = Color.white;
		wideButtonOff.active.textColor = Color.white;

		mediumButton = new GUIStyle();
		mediumButton.font = fontBold;
		mediumButton.fontSize = ScaleFont(60 * yScale);
		mediumButton.alignment = TextAnchor.MiddleCenter;

		mediumButton.normal.background = ChooseTexture(buttonMediumOn, buttonMediumOnSm);
		mediumButton.normal.textColor = Color.white;

		mediumButton.hover.background = ChooseTexture(buttonMediumFill, buttonMediumFillSm);
		mediumButton.hover.textColor = Color.white;

		mediumButton.active.background = ChooseTexture(buttonMediumFill, buttonMediumFillSm);
		mediumButton.active.textColor = Color.black;

		mediumButton.fixedWidth = buttonMediumFill.width * xScale;
		mediumButton.fixedHeight = buttonMediumFill.height * yScale;

		squaredComboButton = new GUIStyle(mediumButton);
		squaredComboButton.normal.background = ChooseTexture(buttonMediumOffSquared, buttonMediumOffSquaredSm);
		squaredComboButton.hover.background = ChooseTexture(buttonMediumSquaredFill, buttonMediumSquaredFillSm);
		squaredComboButton.active.background = ChooseTexture(buttonMediumSquaredFill, buttonMediumSquaredFillSm);

		squaredComboButtonLeft = new GUIStyle(mediumButton);
		squaredComboButtonLeft.normal.background = ChooseTexture(leftButtonMediumOffSquared, leftButtonMediumOffSquaredSm);
		squaredComboButtonLeft.hover.background = ChooseTexture(leftButtonMediumSquaredFill, leftButtonMediumSquaredFillSm);
		squaredComboButtonLeft.active.background = ChooseTexture(leftButtonMediumSquaredFill, leftButtonMediumSquaredFillSm);

		// Hover and active reuse the normal background, so a disabled button gives no visual
		// feedback. ComboInfoButton also discards its click result.
		squaredComboButtonDisabled = new GUIStyle(squaredComboButton);
		squaredComboButtonDisabled.hover.background = squaredComboButtonDisabled.normal.background;
		squaredComboButtonDisabled.active.background = squaredComboButtonDisabled.normal.background;

		squaredComboButtonDisabledLeft = new GUIStyle(squaredComboButtonLeft);
		squaredComboButtonDisabledLeft.hover.background = squaredComboButtonDisabledLeft.normal.background;
		squaredComboButtonDisabledLeft.active.background = squaredComboButtonDisabledLeft.normal.background;

		smallButtonOff = new GUIStyle();
		smallButtonOff.font = fontBold;
		smallButtonOff.fontSize = ScaleFont(36 * yScale);
		smallButtonOff.alignment = TextAnchor.MiddleCenter;

		smallButtonOff.normal.background = ChooseTexture(buttonSmallOff, buttonSmallOffSm);
		smallButtonOff.normal.textColor = Color.white;

		smallButtonOff.hover.background = ChooseTexture(buttonSmallFill, buttonSmallFillSm);
		smallButtonOff.hover.textColor = Color.white;

		smallButtonOff.active.background = ChooseTexture(buttonSmallFill, buttonSmallFillSm);
		smallButtonOff.active.textColor = Color.black;

		// Width is a fixed 200 design pixels, while height follows the texture.
		smallButtonOff.fixedWidth = 200 * xScale;
		smallButtonOff.fixedHeight = buttonSmallOff.height * yScale;

		// All three states share the On texture, so hovering shows no change.
		smallButtonOn = new GUIStyle(smallButtonOff);

		smallButtonOn.normal.background = ChooseTexture(buttonSmallOn, buttonSmallOnSm);
		smallButtonOn.hover.background = ChooseTexture(buttonSmallOn, buttonSmallOnSm);
		smallButtonOn.active.background = ChooseTexture(buttonSmallOn, buttonSmallOnSm);

		// Starts from smallButtonOff and then shrinks to 100x60 design pixels with the regular
		// font.
		superSmallButtonOff = new GUIStyle(smallButtonOff);

		superSmallButtonOff.fixedWidth = 100 * xScale;
		superSmallButtonOff.fixedHeight = 60 * yScale;
		superSmallButtonOff.font = font;
		superSmallButtonOff.fontSize = ScaleFont(32 * yScale);

		// No hover or press change, matching the dimmed appearance the Fade buttons draw with
		// GUI.color alpha 0.3.
		superSmallButtonFade = new GUIStyle(superSmallButtonOff);
		superSmallButtonFade.hover.background = superSmallButtonFade.normal.background;
		superSmallButtonFade.active.background = superSmallButtonFade.normal.background;

		// Copied from smallButtonOn for its backgrounds, then given superSmallButtonOff's size and
		// font, so the On and Off variants line up.
		superSmallButtonOn = new GUIStyle(smallButtonOn);
		superSmallButtonOn.fixedWidth = superSmallButtonOff.fixedWidth;
		superSmallButtonOn.fixedHeight = superSmallButtonOff.fixedHeight;
		superSmallButtonOn.font = superSmallButtonOff.font;
		superSmallButtonOn.fontSize = superSmallButtonOff.fontSize;

		superSmallButtonOffWide = new GUIStyle(superSmallButtonOff);
		superSmallButtonOffWide.fixedWidth = 150 * xScale;

		superSmallButtonOnWide = new GUIStyle(superSmallButtonOn);
		superSmallButtonOnWide.fixedWidth = 150 * xScale;

		adjustedSmallText = new GUIStyle();
		adjustedSmallText.font = fontBold;
		adjustedSmallText.fontSize = ScaleFont(30 * yScale);
		adjustedSmallText.normal.textColor = Color.white;
		// Same height as the super-small buttons, so labels placed beside them centre on the same
		// line.
		adjustedSmallText.fixedHeight = superSmallButtonOn.fixedHeight;
		adjustedSmallText.alignment = TextAnchor.MiddleLeft;

		adjustedSmallTextCentered = new GUIStyle(adjustedSmallText);
		adjustedSmallTextCentered.alignment = TextAnchor.MiddleCenter;

		// Transparent background with dim grey text that turns white on hover and press: a
		// text-only button.
		textButton = new GUIStyle();
		textButton.font = fontBold;
		textButton.fontSize = ScaleFont(48 * yScale);
		textButton.normal.background = transTex;
		textButton.normal.textColor = new Color(0.3f, 0.3f, 0.3f, 1.0f);
		textButton.hover.background = transTex;
		textButton.hover.textColor = Color.white;
		textButton.active.background = transTex;
		textButton.active.textColor = Color.white;

		// Matches smallButtonOff's height, so text laid beside a small button centres with it.
		smallTextOffsetForButtonUpper = new GUIStyle(smallText);
		smallTextOffsetForButtonUpper.clipping = TextClipping.Clip;
		smallTextOffsetForButtonUpper.alignment = TextAnchor.MiddleCenter;
		smallTextOffsetForButtonUpper.fixedHeight = smallButtonOff.fixedHeight;

		smallTextOffsetForButtonUpperNotCentered = new GUIStyle(smallTextOffsetForButtonUpper);
		smallTextOffsetForButtonUpperNotCentered.alignment = TextAnchor.MiddleLeft;

		// Reapplies a stored joystick rect. Nothing happens if the stored string does not split
		// into four parts.
		LoadJoystickOverride();

		// Set last, so CheckInitialized and Awake would retry if anything above threw.
		initialized = true;
	}

	/// <summary>
	/// Truncates toward zero: 36 * 0.5 = 18.0 gives 18, while 0.75 * 48 = 36.0 gives 36.
	/// </summary>
	public int ScaleFont(float f)
	{
		int val = (int)((float)f);
		return val;
	}

	/// <summary>
	/// Persists the choice and reloads the dictionary at once, so the next OnGUI draws translated
	/// strings.
	/// </summary>
	public void SetLanguage(string language)
	{
		this.language = language;
		PlayerPrefs.SetString("language", language);
		LoadTranslation();
	}

	/// <summary>
	/// Reads Resources "Language/&lt;language&gt;" as lines of the form "word|translation". "Cancel
	/// | Annuler" maps "Cancel" to "Annuler". English skips loading completely.
	/// </summary>
	private void LoadTranslation()
	{
		if (language == "en") return;

		// Resources.Load yields null for a missing file, so reading .text throws and the empty
		// catch leaves the dictionary as built so far. LanguageFilter then returns the original
		// strings.
		try
		{
			// A fresh dictionary on every load, so entries from a previous language do not carry
			// over.
			translator = new Dictionary<string, string>();
			TextAsset localizedText = (TextAsset)Resources.Load("Language/" + language);
			string fileContent = localizedText.text;
			// Splits on newline only. A trailing carriage return ends up in the translation piece,
			// and Trim removes it.
			string[] allLines = fileContent.Split('\n');
			foreach (string line in allLines)
			{
				// Blank lines, lines starting with "//", and lines without a pipe are skipped
				// silently.
				if (line.Trim() == string.Empty) continue;
				if (line.StartsWith("//")) continue;
				if (!line.Contains("|")) continue;

				string[] pieces = line.Split('|');
				// A line with two or more pipes splits into more than two pieces, so it is logged
				// and dropped.
				if (pieces.Length != 2)
				{
					Debug.LogError("Error with line: " + line);
					continue;
				}

				string word = pieces[0].Trim();
				string translation = pieces[1].Trim();

				// An empty right side is skipped, so LanguageFilter falls back to the English
				// string.
				if (translation == string.Empty) continue;

				// The first occurrence of a duplicate key wins; later ones are logged and ignored.
				if (translator.ContainsKey(word))
				{
					Debug.LogError("Already contains key: " + word);
					continue;
				}

				translator.Add(word, translation);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Looks up the trimmed string and returns the translation, or the original untrimmed string
	/// when there is none. Text starting with "&lt;div" or "&lt;color" passes through unchanged, so
	/// the popup's "&lt;color=#aaaa00&gt;Helm&lt;/color&gt;" labels are never translated.
	/// </summary>
	public string LanguageFilter(string s)
	{
		if (s == string.Empty) return s;
		if (s.StartsWith("<div")) return s;
		if (s.StartsWith("<color")) return s;

		if (language == "en") return s;

		string ts = s.Trim();
		if (translator.ContainsKey(ts)) return translator[ts];

		return s;
	}

	/// <summary>
	/// Each wrapper below only runs the text through LanguageFilter before calling the matching
	/// Unity GUI or GUILayout method.
	/// </summary>
	public bool GUIRepeatButton(Rect r, string s, GUIStyle style)
	{
		return GUI.RepeatButton(r, LanguageFilter(s), style);
	}

	public bool GUILayoutRepeatButton(string s, GUIStyle style)
	{
		return GUILayout.RepeatButton(LanguageFilter(s), style, new GUILayoutOption[] { });
	}

	public bool GUIButton(Rect r, string s, GUIStyle style)
	{
		return GUI.Button(r, LanguageFilter(s), style);
	}

	public bool GUILayoutButton(string s, GUIStyle style)
	{
		return GUILayout.Button(LanguageFilter(s), style, new GUILayoutOption[] { });
	}

	public void GUILayoutLabel(string s, GUIStyle style, params GUILayoutOption[] options)
	{
		GUILayout.Label(LanguageFilter(s), style, options);
	}

	public void GUILayoutLabel(string s, GUIStyle style)
	{
		GUILayout.Label(LanguageFilter(s), style, new GUILayoutOption[] { });
	}

	public void GUILabel(Rect r, string s, GUIStyle style)
	{
		GUI.Label(r, LanguageFilter(s), style);
	}

	/// <summary>
	/// Returns only the vertical factor. The out-parameter overload below returns both.
	/// </summary>
	public float GetScale()
	{
		return yScale;
	}

	/// <summary>
	/// Compares for exact equality: 1.0 picks the big texture, and any other scale, including above
	/// 1, picks the small one.
	/// </summary>
	public Texture2D ChooseTexture(Texture2D big, Texture2D small)
	{
		if (yScale == 1.0f)
		{
			return big;
		}

		return small;
	}

	/// <summary>
	/// Resolves the scale, stores both factors, rebuilds the styles if yScale changed, and
	/// re-initializes the scene UI builder on every call.
	/// </summary>
	public void UpdateScale(float scale)
	{
		// Stores the raw argument before resolving it, so -1 stays stored and the next launch
		// picks the scale automatically again.
		PlayerPrefs.SetFloat("scaleFactor", scale);
		if (scale == -1.0f)
		{
			scale = 1.0f;

			// Automatic rule: screens under 1500 pixels high get 0.5, so 1080p gives 0.5 and 1600p
			// gives 1.0.
			if (Screen.height < 1500)
			{
				scale = 0.5f;
			}
		}

		float oldYScale = yScale;

		xScale = scale;
		yScale = scale;

		// Initialize runs only on a real change, because it recreates every texture and style.
		if (oldYScale != yScale)
		{
			Initialize();
		}

		// The builder is re-initialized even when the scale did not change, and before it exists
		// this step is skipped.
		dalvevikUIBuilder uIBuilder = dalvevikUIBuilder.GetSceneUIBuilder();
		if (uIBuilder != null)
		{
			uIBuilder.Initialize();
		}
	}

	public void GetScale(out float xScale, out float yScale)
	{
		xScale = this.xScale;
		yScale = this.yScale;
	}

	/// <summary>
	/// Applies the TV inset from adjustFloats to both axes, split evenly between opposite edges.
	/// See the worked numbers at adjustFloats.
	/// </summary>
	public void SetMasterMargins()
	{
		float skinner = adjustFloats[TVAdjust];

		masterMarginLeft = (int)(Screen.width * skinner / 2.0f);
		masterMarginRight = masterMarginLeft;
		masterMarginTop = (int)(Screen.height * skinner / 2.0f);
		masterMarginBottom = masterMarginTop;
	}

	/// <summary>
	/// True while any full-screen popup or panel is open. DrawButtonID uses it to keep joystick
	/// presses from reaching buttons behind an overlay.
	/// </summary>
	public bool Overlay()
	{
		if (options.drawOptions) return true;
		if (options.drawControls) return true;
		if (chat.displayPopup) return true;
		if (displayConsolePopup) return true;
		if (displayConfigAbilitiesPopup) return true;
		if (options.drawQuickChat) return true;
		if (options.drawMap) return true;
		if (options.drawScenarioHelp) return true;
		if (options.drawMissions) return true;
		if (options.drawDialog) return true;

		return false;
	}

	/// <summary>
	/// Pattern shared by the colour buttons: tint the background, draw through the translating
	/// wrapper, restore white, and optionally add the pointer check against containerRect.
	/// </summary>
	public bool Button(string s, GUIStyle style, Color c, bool useOnMouseDown, Rect containerRect)
	{
		bool result = false;

		GUI.backgroundColor = c;
		result = GUILayoutButton(s, style);
		GUI.backgroundColor = Color.white;

		if (useOnMouseDown)
		{
			return CheckOnMouseDown(result, containerRect);
		}
		return result;
	}

	/// <summary>
	/// Same as Button with a fixed red tint. The Green and Yellow versions below differ only in the
	/// tint.
	/// </summary>
	public bool RedButton(string s, GUIStyle style, bool useOnMouseDown, Rect containerRect)
	{
		bool result = false;

		GUI.backgroundColor = colorRed;
		result = GUILayoutButton(s, style);
		GUI.backgroundColor = Color.white;

		if (useOnMouseDown)
		{
			return CheckOnMouseDown(result, containerRect);
		}
		return result;
	}

	public bool GreenButton(string s, GUIStyle style, bool useOnMouseDown, Rect containerRect)
	{
		bool result = false;

		GUI.backgroundColor = colorGreen;
		result = GUILayoutButton(s, style);
		GUI.backgroundColor = Color.white;

		if (useOnMouseDown)
		{
			return CheckOnMouseDown(result, containerRect);
		}
		return result;
	}

	public bool YellowButton(string s, GUIStyle style, bool useOnMouseDown, Rect containerRect)
	{
		bool result = false;

		GUI.backgroundColor = colorYellow;
		result = GUILayoutButton(s, style);
		GUI.backgroundColor = Color.white;

		if (useOnMouseDown)
		{
			return CheckOnMouseDown(result, containerRect);
		}
		return result;
	}

	/// <summary>
	/// Works with an explicit rect, so the pointer check uses r directly as screen space, with no
	/// container offset.
	/// </summary>
	public bool BlueButton(Rect r, string s, GUIStyle style, bool useOnMouseDown)
	{
		bool result = false;

		GUI.backgroundColor = colorBlue;
		result = GUIButton(r, s, style);
		GUI.backgroundColor = Color.white;

		if (useOnMouseDown)
		{
			return CheckOnMouseDown(r, result);
		}
		return result;
	}

	/// <summary>
	/// whichStyle 1 selects wideButton; any other value selects wideButtonOff.
	/// </summary>
	public bool WideButton(Rect r, string s, Color backColor, int whichStyle, bool useOnMouseDown)
	{
		bool result = false;

		GUIStyle backStyle = wideButtonOff;
		if (whichStyle == 1) backStyle = wideButton;
		GUI.backgroundColor = backColor;
		result = GUIButton(r, s, backStyle);
		GUI.backgroundColor = Color.white;

		if (useOnMouseDown)
		{
			return CheckOnMouseDown(r, result);
		}
		return result;
	}

	/// <summary>
	/// repeat selects RepeatButton, which reports true on every frame while held rather than once
	/// per click.
	/// </summary>
	public bool RedButton(Rect r, string s, GUIStyle style, bool repeat, bool useOnMouseDown)
	{
		bool result = false;

		GUI.backgroundColor = colorRed;
		if (repeat)
		{
			result = GUIRepeatButton(r, s, style);
		}
		else
		{
			result = GUIButton(r, s, style);
		}
		GUI.backgroundColor = Color.white;

		if (useOnMouseDown)
		{
			return CheckOnMouseDown(r, result);
		}
		return result;
	}

	public bool GreenButton(Rect r, string s, GUIStyle style, bool repeat, bool useOnMouseDown)
	{
		bool result = false;

		GUI.backgroundColor = colorGreen;
		if (repeat)
		{
			result = GUIRepeatButton(r, s, style);
		}
		else
		{
			result = GUIButton(r, s, style);
		}
		GUI.backgroundColor = Color.white;

		if (useOnMouseDown)
		{
			return CheckOnMouseDown(r, result);
		}
		return result;
	}

	/// <summary>
	/// Defaults useMouseDelay to true, so a hit starts the lockout.
	/// </summary>
	public bool BlueButton(Rect r, string s, GUIStyle style, bool repeat, bool useOnMouseDown)
	{
		return BlueButton(r, s, style, repeat, useOnMouseDown, true);
	}

	/// <summary>
	/// With useMouseDelay false, a pointer hit neither waits for nor starts the lockout, which
	/// suits repeat-style presses.
	/// </summary>
	public bool BlueButton(Rect r, string s, GUIStyle style, bool repeat, bool useOnMouseDown, bool useMouseDelay)
	{
		bool result = false;

		GUI.backgroundColor = colorBlue;
		if (repeat)
		{
			result = GUIRepeatButton(r, s, style);
		}
		else
		{
			result = GUIButton(r, s, style);
		}
		GUI.backgroundColor = Color.white;

		bool showDebug = false;
		if (useOnMouseDown)
		{
			return CheckOnMouseDown(r, result, showDebug, useMouseDelay);
		}
		return result;
	}

	/// <summary>
	/// The background tint is a fixed dark grey, not one of the named colours.
	/// </summary>
	public bool GreyButton(string s, GUIStyle style, bool useOnMouseDown, Rect containerRect)
	{
		bool result = false;

		GUI.backgroundColor = new Color(0.3f, 0.3f, 0.3f, 1.0f);
		result = GUILayoutButton(s, style);
		GUI.backgroundColor = Color.white;

		if (useOnMouseDown)
		{
			return CheckOnMouseDown(result, containerRect);
		}
		return result;
	}

	public bool BlueButton(string s, GUIStyle style, bool useOnMouseDown, Rect containerRect)
	{
		bool result = false;

		GUI.backgroundColor = colorBlue;
		result = GUILayoutButton(s, style);
		GUI.backgroundColor = Color.white;

		if (useOnMouseDown)
		{
			return CheckOnMouseDown(result, containerRect);
		}
		return result;
	}

	/// <summary>
	/// Skips the pointer check. It records the button's rect, offset by the container origin, in
	/// lastRect for the caller's own hit testing.
	/// </summary>
	public bool BlueButtonRepeat(string s, GUIStyle style, Rect containerRect)
	{
		bool result = false;

		GUI.backgroundColor = colorBlue;
		result = GUILayoutRepeatButton(s, style);
		lastRect = GUILayoutUtility.GetLastRect();
		lastRect.x += containerRect.x;
		lastRect.y += containerRect.y;
		GUI.backgroundColor = Color.white;

		return result;
	}

	/// <summary>
	/// Small buttons rely on the GUI click alone, with no touch polling and no lockout.
	/// </summary>
	public bool BlueSmallButtonOff(string s, bool repeatButton)
	{
		bool result = false;

		GUI.backgroundColor = colorBlue;
		if (repeatButton) result = GUILayoutRepeatButton(s, smallButtonOff);
		else result = GUILayoutButton(s, smallButtonOff);
		GUI.backgroundColor = Color.white;

		return result;
	}

	public bool BlueSmallButtonOn(string s)
	{
		return BlueSmallButtonOn(s, false);
	}

	public bool BlueSmallButtonOn(string s, bool repeatButton)
	{
		bool result = false;

		GUI.backgroundColor = colorBlue;
		if (repeatButton) result = GUILayoutRepeatButton(s, smallButtonOn);
		else result = GUILayoutButton(s, smallButtonOn);
		GUI.backgroundColor = Color.white;

		return result;
	}

	public bool BlueSmallButtonOff(string s)
	{
		return BlueSmallButtonOff(s, false);
	}

	/// <summary>
	/// Super-small buttons always go through the layout pointer check.
	/// </summary>
	public bool BlueSuperSmallButtonOff(string s, bool repeatButton, Rect containerRect)
	{
		bool result = false;

		GUI.backgroundColor = colorBlue;
		if (repeatButton) result = GUILayoutRepeatButton(s, superSmallButtonOff);
		else result = GUILayoutButton(s, superSmallButtonOff);
		GUI.backgroundColor = Color.white;

		return CheckOnMouseDown(result, containerRect);
	}

	public bool BlueSuperSmallButtonOn(string s, Rect containerRect)
	{
		bool result = false;

		GUI.backgroundColor = colorBlue;
		result = GUILayoutButton(s, superSmallButtonOn);
		GUI.backgroundColor = Color.white;

		return CheckOnMouseDown(result, containerRect);
	}

	/// <summary>
	/// Always pointer-checked against containerRect. Message passes its own area here.
	/// </summary>
	public bool GreenMediumButton(string s, Rect containerRect)
	{
		bool result = false;

		GUI.backgroundColor = colorGreen;
		result = GUILayoutButton(s, mediumButton);
		GUI.backgroundColor = Color.white;

		return CheckOnMouseDown(result, containerRect);
	}

	/// <summary>
	/// Arbitrary tint, GUI click only.
	/// </summary>
	public bool MediumButton(string s, Color color)
	{
		bool result = false;

		GUI.backgroundColor = color;
		result = GUILayoutButton(s, mediumButton);
		GUI.backgroundColor = Color.white;

		return result;
	}

	public bool BlueMediumButton(string s)
	{
		bool result = false;

		GUI.backgroundColor = colorBlue;
		result = GUILayoutButton(s, mediumButton);
		GUI.backgroundColor = Color.white;

		return result;
	}

	public bool GreenSmallButtonOff(string s, bool repeatButton)
	{
		bool result = false;

		GUI.backgroundColor = colorGreen;
		if (repeatButton) result = GUILayoutRepeatButton(s, smallButtonOff);
		else result = GUILayoutButton(s, smallButtonOff);
		GUI.backgroundColor = Color.white;

		return result;
	}

	public bool GreenSmallButtonOn(string s, bool repeatButton, Rect containerRect)
	{
		bool result = false;

		GUI.backgroundColor = colorGreen;
		if (repeatButton) result = GUILayoutRepeatButton(s, smallButtonOn);
		else result = GUILayoutButton(s, smallButtonOn);
		GUI.backgroundColor = Color.white;

		return result;
	}

	/// <summary>
	/// Draws at 30% opacity and then resets GUI.color to white, so later controls are not dimmed.
	/// </summary>
	public bool GreenSmallButtonOffFade(string s, bool repeatButton)
	{
		bool result = false;

		GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.3f);
		GUI.backgroundColor = colorGreen;
		if (repeatButton) result = GUILayoutRepeatButton(s, smallButtonOff);
		else result = GUILayoutButton(s, smallButtonOff);
		GUI.backgroundColor = Color.white;
		GUI.color = Color.white;

		return result;
	}

	public bool GreenSuperSmallButtonOn(string s, bool repeatButton, Rect containerRect)
	{
		bool result = false;

		GUI.backgroundColor = colorGreen;
		if (repeatButton) result = GUILayoutRepeatButton(s, superSmallButtonOn);
		else result = GUILayoutButton(s, superSmallButtonOn);
		GUI.backgroundColor = Color.white;

		return CheckOnMouseDown(result, containerRect);
	}

	public bool GreenSuperSmallButtonOff(string s, bool repeatButton, bool useOnMouseDown, Rect containerRect)
	{
		bool result = false;

		GUI.backgroundColor = colorGreen;
		if (repeatButton) result = GUILayoutRepeatButton(s, superSmallButtonOff);
		else result = GUILayoutButton(s, superSmallButtonOff);
		GUI.backgroundColor = Color.white;

		if (useOnMouseDown)
		{
			return CheckOnMouseDown(result, containerRect);
		}

		return result;
	}

	public bool RedSuperSmallButtonOn(string s, bool repeatButton, Rect containerRect)
	{
		bool result = false;

		GUI.backgroundColor = colorRed;
		if (repeatButton) result = GUILayoutRepeatButton(s, superSmallButtonOn);
		else result = GUILayoutButton(s, superSmallButtonOn);
		GUI.backgroundColor = Color.white;

		return CheckOnMouseDown(result, containerRect);
	}

	/// <summary>
	/// The Fade style gives no hover change. The pointer check still applies, so faded buttons stay
	/// pressable.
	/// </summary>
	public bool GreenSuperSmallButtonOffFade(string s, bool repeatButton, Rect containerRect)
	{
		bool result = false;

		GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.3f);
		GUI.backgroundColor = colorGreen;
		if (repeatButton) result = GUILayoutRepeatButton(s, superSmallButtonFade);
		else result = GUILayoutButton(s, superSmallButtonFade);
		GUI.backgroundColor = Color.white;
		GUI.color = Color.white;

		return CheckOnMouseDown(result, containerRect);
	}

	public bool RedSuperSmallButtonOffFade(string s, bool repeatButton, Rect containerRect)
	{
		bool result = false;

		GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.3f);
		GUI.backgroundColor = colorRed;
		if (repeatButton) result = GUILayoutRepeatButton(s, superSmallButtonFade);
		else result = GUILayoutButton(s, superSmallButtonFade);
		GUI.backgroundColor = Color.white;
		GUI.color = Color.white;

		return CheckOnMouseDown(result, containerRect);
	}

	public bool BlueSuperSmallButtonOffFade(string s, bool repeatButton, Rect containerRect)
	{
		bool result = false;

		GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.3f);
		GUI.backgroundColor = colorBlue;
		if (repeatButton) result = GUILayoutRepeatButton(s, superSmallButtonFade);
		else result = GUILayoutButton(s, superSmallButtonFade);
		GUI.backgroundColor = Color.white;
		GUI.color = Color.white;

		return CheckOnMouseDown(result, containerRect);
	}

	/// <summary>
	/// The shorter overloads pass buttonID -1 (no hardware button) and an empty additionalInput.
	/// </summary>
	public bool ComboInfoButton(string infoText, string buttonText, Color infoBackground, Color buttonBackground, bool disabled, bool leftOrientation, Rect containerRect)
	{
		return ComboInfoButton(infoText, buttonText, infoBackground, buttonBackground, disabled, leftOrientation, containerRect, -1, string.Empty);
	}

	public bool ComboInfoButton(string infoText, string buttonText, Color infoBackground, Color buttonBackground, bool disabled, bool leftOrientation, Rect containerRect, int buttonID)
	{
		return ComboInfoButton(infoText, buttonText, infoBackground, buttonBackground, disabled, leftOrientation, containerRect, buttonID, string.Empty);
	}

	/// <summary>
	/// Draws an info label next to a square button in one horizontal row and reports a press from
	/// the GUI, the pointer, a hardware Fire button or the joystick.
	/// </summary>
	public bool ComboInfoButton(string infoText, string buttonText, Color infoBackground, Color buttonBackground, bool disabled, bool leftOrientation, Rect containerRect, int buttonID, string additionalInput)
	{
		// Left orientation goes to ComboInfoButtonLeft, which checks only the GUI click and the
		// pointer.
		if (leftOrientation)
		{
			return ComboInfoButtonLeft(infoText, buttonText, infoBackground, buttonBackground, disabled, containerRect, buttonID);
		}

		bool val = false;
		bool combo = false;

		GUI.color = Color.white;
		GUILayout.BeginHorizontal();
		GUI.backgroundColor = infoBackground;

		GUIStyle use = squaredComboInfo;
		// use refers to the shared squaredComboInfoPadded style, so the assigned icon background
		// stays on that style for later draws.
		if (buttonID >= 0 && dalvevikGlobal.isOuya)
		{
			GUI.backgroundColor = Color.white;
			use = squaredComboInfoPadded;
			use.normal.background = ouyaButs[buttonID];
		}

		GUILayoutLabel(infoText, use);
		GUI.backgroundColor = buttonBackground;

		// A disabled button is still drawn, so the layout stays the same.
		if (disabled)
		{
			GUILayoutButton(buttonText, squaredComboButtonDisabled);
		}
		else
		{
			val = GUILayoutButton(buttonText, squaredComboButton);
		}
		GUI.backgroundColor = Color.white;
		GUI.color = Color.white;
		GUILayout.EndHorizontal();

		// With a hardware button ID, the pointer check also runs on desktop, not only on mobile
		// devices.
		bool alwaysCheck = false;
		if (buttonID >= 0) alwaysCheck = true;

		combo = CheckOnMouseDown(val, containerRect, alwaysCheck);
		// The check above still runs for a disabled button, which updates lastRect, but its result
		// is ignored.
		if (disabled) return false;
		if (combo) return true;

		return ButtonIDPressed(buttonID, additionalInput);
	}

	/// <summary>
	/// A hardware press counts only when buttonID is 0 or more. Keyboard or pad Fire buttons are
	/// tried before the joystick.
	/// </summary>
	public bool ButtonIDPressed(int buttonID, string additionalInput)
	{
		if (buttonID < 0) return false;

		if (PressedButtonID(buttonID, additionalInput)) return true;

		return joystick.ButtonIDPressed(buttonID);
	}

	/// <summary>
	/// IDs 0 to 4 map to Fire1 to Fire5. additionalInput, when given, is an extra Input button name
	/// that counts for any of those five IDs; other IDs return false.
	/// </summary>
	private bool PressedButtonID(int buttonID, string additionalInput)
	{
		if (uiBuilder.TextBoxFocused()) return false;

		bool ai = false;
		// Input.GetButton is true for every frame the button is held, so callers see repeated
		// presses while it stays down.
		if (additionalInput != string.Empty) ai = Input.GetButton(additionalInput);

		if (buttonID == 0)
		{
			if (Input.GetButton("Fire1") || ai) return true;
		}
		if (buttonID == 1)
		{
			if (Input.GetButton("Fire2") || ai) return true;
		}
		if (buttonID == 2)
		{
			if (Input.GetButton("Fire3") || ai) return true;
		}
		if (buttonID == 3)
		{
			if (Input.GetButton("Fire4") || ai) return true;
		}
		if (buttonID == 4)
		{
			if (Input.GetButton("Fire5") || ai) return true;
		}
		return false;
	}

	/// <summary>
	/// Draws the icon inside lastRect, 8 and 16 design pixels in from its corner. A joystick press
	/// counts only if nothing was clicked and no overlay is open.
	/// </summary>
	private bool DrawButtonID(bool result, int buttonID)
	{
		if (buttonID < 0) return result;

		if (dalvevikGlobal.isOuya)
		{
			Texture2D buttonIcon = ouyaIcons[buttonID];
			Rect r = new Rect(0.0f, 0.0f, buttonIcon.width * xScale, buttonIcon.height * yScale);
			r.x += lastRect.x + 8.0f * xScale;
			r.y += lastRect.y + 16.0f * yScale;
			DrawTexture(r, buttonIcon);
		}

		if (result) return result;
		if (Overlay()) return result;
		return joystick.ButtonIDPressed(buttonID);
	}

	/// <summary>
	/// Mirror of ComboInfoButton with the button first and the label after it, using the
	/// left-facing textures.
	/// </summary>
	private bool ComboInfoButtonLeft(string infoText, string buttonText, Color infoBackground, Color buttonBackground, bool disabled, Rect containerRect, int buttonID)
	{
		bool val = false;

		GUI.color = Color.white;
		GUILayout.BeginHorizontal();
		GUI.backgroundColor = buttonBackground;
		if (disabled)
		{
			GUILayoutButton(buttonText, squaredComboButtonDisabledLeft);
		}
		else
		{
			val = GUILayoutButton(buttonText, squaredComboButtonLeft);
		}

		GUI.backgroundColor = infoBackground;
		GUILayoutLabel(infoText, squaredComboInfoLeft);
		GUI.backgroundColor = Color.white;
		GUI.color = Color.white;
		GUILayout.EndHorizontal();

		bool combo = CheckOnMouseDown(val, containerRect);
		return combo;
	}

	/// <summary>
	/// Like ComboInfoButtonLeft but with the medium info label texture.
	/// </summary>
	private bool ComboInfoButtonMediumLeft(string infoText, string buttonText, Color infoBackground, Color buttonBackground, bool disabled, Rect containerRect, int buttonID)
	{
		bool val = false;

		GUI.color = Color.white;
		GUILayout.BeginHorizontal();
		GUI.backgroundColor = buttonBackground;
		if (disabled)
		{
			GUILayoutButton(buttonText, squaredComboButtonDisabledLeft);
		}
		else
		{
			val = GUILayoutButton(buttonText, squaredComboButtonLeft);
		}

		GUI.backgroundColor = infoBackground;
		GUILayoutLabel(infoText, squaredComboInfoMediumLeft);
		GUI.backgroundColor = Color.white;
		GUI.color = Color.white;
		GUILayout.EndHorizontal();

		bool combo = CheckOnMouseDown(val, containerRect);
		return combo;
	}

	/// <summary>
	/// Pointer-checked red medium button. Message uses it for Cancel.
	/// </summary>
	public bool RedMediumButton(string s, Rect containerRect)
	{
		bool result = false;

		GUI.backgroundColor = colorRed;
		result = GUILayoutButton(s, mediumButton);
		GUI.backgroundColor = Color.white;

		return CheckOnMouseDown(result, containerRect);
	}

	/// <summary>
	/// Sets 30% opacity and does not restore it, so GUI.color is still faded when this returns and
	/// the caller must reset it.
	/// </summary>
	public bool RedMediumButtonFade(string s, Rect containerRect)
	{
		GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.3f);
		return RedMediumButton(s, containerRect);
	}

	public bool RedSmallButtonOff(string s, bool repeatButton)
	{
		bool result = false;

		GUI.backgroundColor = colorRed;
		if (repeatButton) result = GUILayoutRepeatButton(s, smallButtonOff);
		else result = GUILayoutButton(s, smallButtonOff);
		GUI.backgroundColor = Color.white;

		return result;
	}

	public bool RedSuperSmallButtonOff(string s, bool repeatButton, bool useOnMouseDown, Rect containerRect)
	{
		bool result = false;

		GUI.backgroundColor = colorRed;
		if (repeatButton) result = GUILayoutRepeatButton(s, superSmallButtonOff);
		else result = GUILayoutButton(s, superSmallButtonOff);
		GUI.backgroundColor = Color.white;

		if (useOnMouseDown)
		{
			return CheckOnMouseDown(result, containerRect);
		}

		return result;
	}

	/// <summary>
	/// Draws the icon at 75% size, 60 design pixels left of lastRect. It must follow the control it
	/// labels, so lastRect holds that control.
	/// </summary>
	public void DrawOuyaButton(int which)
	{
		Texture2D buttonIcon = ouyaIcons[which];
		Rect r = new Rect(0.0f, 0.0f, buttonIcon.width * xScale * 0.75f, buttonIcon.height * yScale * 0.75f);
		r.x += lastRect.x - 60.0f * xScale;
		r.y += lastRect.y - 0.0f * yScale;
		DrawTexture(r, buttonIcon);
	}

	/// <summary>
	/// Default without alwaysCheck: desktop relies on the GUI click alone.
	/// </summary>
	public bool CheckOnMouseDown(bool result, Rect containerRect)
	{
		return CheckOnMouseDown(result, containerRect, false);
	}

	/// <summary>
	/// Maps the last layout control into screen space through containerRect and then tests the
	/// pointer. Any exception, such as GetLastRect called outside a layout group, is swallowed and
	/// the GUI result is returned.
	/// </summary>
	public bool CheckOnMouseDown(bool result, Rect containerRect, bool alwaysCheck)
	{
		try
		{
			// lastRect receives the layout-local rect, before the container offset is added.
			Rect r = GUILayoutUtility.GetLastRect();
			lastRect = r;
			r.x += containerRect.x;
			r.y += containerRect.y;
			lastCheckRect = new Rect(r);

			// A control starting past the container's far edge, or off the screen, is treated as
			// scrolled or clipped out and cannot be hit.
			if (r.x > containerRect.xMax) return false;
			if (r.y > containerRect.yMax) return false;

			if (r.x > Screen.width) return false;
			if (r.y > Screen.height) return false;

			// A GUI click already counts, so no pointer polling is needed.
			if (result) return result;

			// On desktop, and without alwaysCheck, the GUI click is trusted alone; otherwise the
			// screen rect is tested against touches or the mouse.
			if (!dalvevikGlobalVariables.IsMobileDevice() && !alwaysCheck) return result;
			return CheckOnMouseDown(r, result);
		}
		catch
		{
		}

		return result;
	}

	/// <summary>
	/// The two shorter overloads default showDebug to false and useMouseDelay to true.
	/// </summary>
	public bool CheckOnMouseDown(Rect r, bool result)
	{
		return CheckOnMouseDown(r, result, false);
	}

	public bool CheckOnMouseDown(Rect r, bool result, bool showDebug)
	{
		return CheckOnMouseDown(r, result, showDebug, true);
	}

	/// <summary>
	/// Polls touches or mouse button 0 against screen rect r. It returns true on a hit and then
	/// starts the lockout.
	/// </summary>
	public bool CheckOnMouseDown(Rect r, bool result, bool showDebug, bool useMouseDelay)
	{
		if (result) return result;

		// While the lockout runs, pointer hits are ignored for calls that honour it. A GUI click
		// bypasses this through the check above.
		if (onMouseDownDelayLeft > 0.0f && useMouseDelay) return false;

		// A width or height of exactly 1 is rejected, because 1x1 is the placeholder size that
		// this class's rects start with.
		if (r.width == 1.0f) return false;
		if (r.height == 1.0f) return false;

		try
		{
			// Testing only during Repaint gives one poll per frame instead of one per GUI event.
			if (Event.current.type == EventType.Repaint)
			{
				if (showDebug) Debug.Log(r);

				if (dalvevikGlobalVariables.IsMobileDevice())
				{
					if (showDebug) Debug.Log("TouchCount: " + Input.touchCount);
					if (Input.touchCount == 0) return false;

					foreach (Touch touch in Input.touches)
					{
						// Ended and Canceled touches are skipped, so a lifted finger cannot
						// trigger a hit.
						if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
						{
							// Flips y from the bottom-up Input space to the top-down GUI space: at
							// a 1080-pixel height, touch y 100 becomes GUI y 980.
							Vector2 pos = new Vector2(touch.position.x, Screen.height - touch.position.y);
							if (showDebug) Debug.Log("TouchPos: " + pos);

							if (r.Contains(pos))
							{
								// Touch hits start the lockout only when useMouseDelay is set.
								if (useMouseDelay) onMouseDownDelayLeft = onMouseDownDelay;
								return true;
							}
						}
					}
				}
				else
				{
					if (Input.GetMouseButton(0))
					{
						Vector2 pos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
						if (showDebug) Debug.Log("MousePos: " + pos);

						if (r.Contains(pos))
						{
							// Mouse hits start the lockout even when useMouseDelay is false.
							onMouseDownDelayLeft = onMouseDownDelay;
							return true;
						}
					}
				}
			}
		}
		catch
		{
		}

		return false;
	}

	/// <summary>
	/// Tints the black texture to the given alpha over the whole screen and restores white, so
	/// later draws are not darkened.
	/// </summary>
	public void BlackOut(float alpha)
	{
		GUI.color = new Color(1.0f, 1.0f, 1.0f, alpha);
		DrawTexture(new Rect(0.0f, 0.0f, Screen.width, Screen.height), blackTex);
		GUI.color = Color.white;
	}

	/// <summary>
	/// None means no choice yet. Callers keep calling Message each frame until OK or Cancel comes
	/// back.
	/// </summary>
	public enum MessageResults
	{
		None,
		OK,
		Cancel
	}

	public MessageResults Message(string s, bool center)
	{
		return Message(s, center, string.Empty, string.Empty);
	}

	public MessageResults Message(string s, bool center, string OK, string CANCEL)
	{
		return Message(almostLargeHeading, s, center, OK, CANCEL);
	}

	/// <summary>
	/// Darkens the screen and draws a centred band 460 design pixels high with the text, plus
	/// optional Cancel and OK buttons. Empty button labels hide those buttons.
	/// </summary>
	public MessageResults Message(GUIStyle style, string s, bool center, string OK, string CANCEL)
	{
		float height = 460.0f * yScale;
		MessageResults mr = MessageResults.None;

		if (OK != string.Empty || CANCEL != string.Empty)
		{
			height = 460.0f * yScale;
		}

		BlackOut(0.8f);

		// Screen.height / 2 is integer division, so on odd heights the band sits half a pixel
		// higher.
		Rect r = new Rect(0.0f, Screen.height / 2 - height / 2, Screen.width, height);
		GUILayout.BeginArea(r);
		GUILayout.BeginHorizontal();
		if (center) GUILayout.FlexibleSpace();
		GUILayoutLabel(s, style);
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		// Adds a grey keyboard hint under prompts starting with "Password", only on iOS.
		if (s.StartsWith("Password") && dalvevikGlobalVariables.IsIOS())
		{
			GUILayout.Space(10.0f * yScale);
			GUI.color = Color.grey;
			GUILayout.BeginHorizontal();
			if (center) GUILayout.FlexibleSpace();
			GUILayoutLabel("iPhone and iPad users, be sure to hit 'done' or 'return' on the keyboard." , normalText);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUI.color = Color.white;
			GUILayout.Space(10.0f * yScale);
		}

		if (OK != string.Empty || CANCEL != string.Empty)
		{
			GUILayout.Space(20.0f * yScale);
			GUILayout.BeginHorizontal();
			if (center) GUILayout.FlexibleSpace();

			if (CANCEL != string.Empty)
			{
				// The joystick B button also cancels. Both tests share containerRect r, so the
				// pointer check runs in screen space.
				if (RedMediumButton(CANCEL, r) 
					|| joystick.BButtonPressed()
				   )
				{
					mr = MessageResults.Cancel;
				}
				if (OK != string.Empty) GUILayout.Space(20.0f * xScale);
			}

			// OK is tested after Cancel, so if both fire in one frame the result is OK.
			if (OK != string.Empty)
			{
				if (GreenMediumButton(OK, r)
					|| joystick.AButtonPressed()
				   )
				{
					mr = MessageResults.OK;
				}
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}

		GUILayout.EndArea();

		return mr;
	}

	/// <summary>
	/// Single large centred line, 340 design pixels from the top. OnGUI uses it for the temporary
	/// message.
	/// </summary>
	public void UpperMessage(string s)
	{
		float height = 140.0f * yScale;
		Rect r = new Rect(0.0f, 340.0f * yScale, Screen.width, height);
		GUILayout.BeginArea(r);
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayoutLabel(s, largeHeading);
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
	}

	/// <summary>
	/// Same line as UpperMessage, but centred vertically.
	/// </summary>
	public void CenteredMessage(string s)
	{
		float height = 140.0f * yScale;
		Rect r = new Rect(0.0f, Screen.height / 2 - height / 2, Screen.width, height);
		GUILayout.BeginArea(r);
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayoutLabel(s, largeHeading);
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
	}

	public bool Toggle(bool currentValue, Rect containerRect)
	{
		return Toggle(currentValue, "Yes", "No", containerRect);
	}

	/// <summary>
	/// Draws Yes and No side by side and dims the side that does not match currentValue. It returns
	/// the new value and plays a click sound when a side is pressed; if both report a press, No is
	/// evaluated last and wins.
	/// </summary>
	public bool Toggle(bool currentValue, string yes, string no, Rect containerRect)
	{
		bool retValue = currentValue;
		if (!currentValue)
		{
			GUI.color = toggleOff;
		}
		if (GreenButton(yes, toggleLeft, true, containerRect))
		{
			dalvevikGlobal.PlayButtonPress();
			retValue = true;
		}
		GUI.color = Color.white;
		if (currentValue)
		{
			GUI.color = toggleOff;
		}
		if (RedButton(no, toggleRight, true, containerRect))
		{
			dalvevikGlobal.PlayButtonPress();
			retValue = false;
		}
		GUI.color = Color.white;

		return retValue;
	}

	/// <summary>
	/// Initializes here only if Awake and GetSceneUIHelper both left it uninitialized.
	/// </summary>
	void Start()
	{
		float x = 1.0f;
		float y = 1.0f;
		GetScale(out x, out y);

		if (!initialized) Initialize();
	}

	/// <summary>
	/// Guards Initialize. CheckInitialized, Awake and Start all check it.
	/// </summary>
	bool initialized = false;

	/// <summary>
	/// Re-fetches scene singletons that come back null after a scene change, counts down all
	/// timers, and runs PeriodicUpdate when its timer reaches zero.
	/// </summary>
	void Update()
	{
		if (dalvevikGlobal == null) dalvevikGlobal = dalvevikGlobalVariables.GetSceneGlobalVariables();
		if (joystick == null) joystick = dalvevikJoystick.GetSceneJoyStick();
		if (chat == null) chat = dalvevikChat.GetSceneChat();

		// A one-shot flag: it is cleared before dumping, so the lists print once per set.
		if (dumpWordsList)
		{
			dumpWordsList = false;
			string s = string.Empty;

			foreach (string w in wordsList)
			{
				s += w + "|\n";
			}
			Debug.Log(s);

			s = string.Empty;
			foreach (string w in tagWordsList)
			{
				s += w + "|\n";
			}
			Debug.Log(s);
		}

		// Each timer is clamped to its full length, so a larger value is cut back on the next
		// frame and the timer never goes below zero.
		onMouseDownDelayLeft = Mathf.Clamp(onMouseDownDelayLeft - Time.deltaTime, 0.0f, onMouseDownDelay);
		joystickDelayLeft = Mathf.Clamp(joystickDelayLeft - Time.deltaTime, 0.0f, joystickDelay);

		tempMessageTimeLeft = Mathf.Clamp(tempMessageTimeLeft - Time.deltaTime, 0.0f, tempMessageTime);

		periodicUpdateLeft = Mathf.Clamp(periodicUpdateLeft - Time.deltaTime, 0.0f, periodicUpdate);
		// The exact zero test works because the clamp pins the timer at 0.
		if (periodicUpdateLeft == 0.0f) PeriodicUpdate();
	}

	/// <summary>
	/// Resets its own timer, so the margins refresh every periodicUpdate seconds.
	/// </summary>
	private void PeriodicUpdate()
	{
		SetMasterMargins();
		periodicUpdateLeft = periodicUpdate;
	}

	/// <summary>
	/// The duration is clamped by Update to tempMessageTime. A duration of zero, or an empty
	/// string, shows nothing.
	/// </summary>
	public void SetTempMessage(string s, float newTempMessageTime)
	{
		tempMessage = s;
		tempMessageTimeLeft = newTempMessageTime;
	}

	void OnGUI()
	{
		// For its last second the message fades, with alpha equal to the time left: at 0.4 seconds
		// left it draws at 40% opacity.
		if (tempMessageTimeLeft > 0.0f && tempMessage != string.Empty)
		{
			if (tempMessageTimeLeft <= 1.0f)
			{
				GUI.color = new Color(1.0f, 1.0f, 1.0f, tempMessageTimeLeft);
			}
			UpperMessage(tempMessage);
			GUI.color = Color.white;
		}
	}

	/// <summary>
	/// True on screens under 768 pixels high.
	/// </summary>
	public static bool TightFit()
	{
		if (Screen.height < 768) return true;

		return false;
	}

	/// <summary>
	/// Applies only on Android, for heights from 701 to 800 inclusive.
	/// </summary>
	public static bool SlightlyTight()
	{
		if (!dalvevikGlobalVariables.IsAndroid()) return false;

		if (Screen.height > 700 && Screen.height <= 800) return true;

		return false;
	}

	/// <summary>
	/// Must be called before Overlay, ThumbControl or the thumb input methods, which read options
	/// without checking it.
	/// </summary>
	public void SetOptions(dalvevikOptions options)
	{
		this.options = options;
	}

	/// <summary>
	/// Expects "x,y,width,height" in pixels. Spaces are removed first, so "10, 20, 300, 300" is
	/// stored as "10,20,300,300".
	/// </summary>
	public void SetJoystickOverride(string s)
	{
		// Cleared to 1x1 first, so an empty or malformed string removes the override rather than
		// keeping the old one.
		overrideJoystickRect = new Rect(0, 0, 1, 1);

		s = s.Trim().Replace(" ", string.Empty);
		PlayerPrefs.SetString("overrideJoystickRect", s);
		// An empty string is still stored, so the next launch loads no override.
		if (s == string.Empty) return;
		ProcessJoystickOverride(s);
	}

	private void LoadJoystickOverride()
	{
		string s = PlayerPrefs.GetString("overrideJoystickRect", string.Empty);
		ProcessJoystickOverride(s);
	}

	/// <summary>
	/// Exactly four comma-separated parts are required; otherwise the current rect is left
	/// unchanged.
	/// </summary>
	private void ProcessJoystickOverride(string s)
	{
		string[] pieces = s.Split(',');
		if (pieces.Length != 4) return;

		overrideJoystickRect.x = dalvevikGlobalVariables.CheckInt(pieces[0]);
		overrideJoystickRect.y = dalvevikGlobalVariables.CheckInt(pieces[1]);
		overrideJoystickRect.width = dalvevikGlobalVariables.CheckInt(pieces[2]);
		overrideJoystickRect.height = dalvevikGlobalVariables.CheckInt(pieces[3]);
	}

	/// <summary>
	/// Places the stick base and the thumb for the current turnDesired. It also sets joyStickRect
	/// and joyStickRectFudge even when drawThumb is false, so it must run before the input methods
	/// in a frame that reads them.
	/// </summary>
	public void ThumbControl(Vector3 turnDesired, bool drawThumb)
	{
		Color backColor = colorBlue;
		backColor.a = 0.9f;
		GUI.color = backColor;
		Texture2D tex = thumbJoyStick;

		float adjust = 0.9f;
		float width = tex.width * xScale * adjust;
		float height = tex.height * yScale * adjust;

		// A user override wider than 2 pixels takes precedence over the computed placement.
		if (overrideJoystickRect.width > 2.0f)
		{
			joyStickRect = overrideJoystickRect;
		}
		else
		{
			// The base is centred 280 design pixels from the left margin and sits 10 design pixels
			// above the bottom margin, at 90% of the texture size. With a 400-pixel texture,
			// xScale 0.5 and a 96-pixel margin: width 180 and x = 96 + 140 - 90 = 146.
			joyStickRect = new Rect(masterMarginLeft + (280 * xScale) - width / 2.0f, Screen.height - masterMarginBottom - ((10 * yScale) + height), width, height);
		}

		// The catch area grows 200 * xScale on every side, adding 100 pixels per side at half
		// scale, so a finger drifting off the base still steers.
		joyStickRectFudge = new Rect(joyStickRect);
		float adder = xScale * 200.0f;
		joyStickRectFudge.x -= adder;
		joyStickRectFudge.y -= adder;
		joyStickRectFudge.width += adder * 2.0f;
		joyStickRectFudge.height += adder * 2.0f;

		if (drawThumb) DrawTexture(joyStickRect, tex);

		backColor = colorBlue;
		tex = thumbJoyStickThumb;
		float radius = joyStickRect.width / 2.0f;
		Vector2 center = new Vector2(joyStickRect.center.x, joyStickRect.center.y);

		float x = turnDesired.x * Mathf.PI / 2.0f;
		float y = turnDesired.y * Mathf.PI / 2.0f;

		// Full deflection moves the thumb centre to the base's edge: a 180-wide base at
		// turnDesired.x 1 shifts it 90 pixels.
		float moveX = radius * turnDesired.x;
		float moveY = radius * turnDesired.y;

		// Inverted helm Y flips the drawn thumb, mirroring the flip in ProcessInputToThumbControl,
		// so the thumb follows the finger.
		if (options.helmYAxis < 0)
		{
			moveY *= -1.0f;
		}

		if (turnDesired.x == 0.0f && turnDesired.y == 0.0f)
		{
			moveX = 0.0f;
			moveY = 0.0f;
		}

		// The thumb texture is centred on the deflected point and drawn at full texture size times
		// the scale.
		Rect r = new Rect(center.x + moveX - (tex.width * xScale) / 2.0f, center.y + moveY - (tex.height * yScale) / 2.0f, tex.width * xScale, tex.height * yScale);
		if (drawThumb) DrawTexture(r, tex);

		GUI.color = Color.white;
	}

	/// <summary>
	/// A null texture is skipped and draw exceptions are swallowed, so callers may pass unassigned
	/// textures.
	/// </summary>
	public static void DrawTexture(Rect r, Texture2D tex)
	{
		if (tex == null) return;

		try
		{
			GUI.DrawTexture(r, tex);
		}
		catch (System.Exception)
		{
		}
	}

	/// <summary>
	/// Turns keyboard axes into a point on the base and runs the shared pointer path. A zero vector
	/// returns turnDesired unchanged.
	/// </summary>
	public Vector3 ProcessKeyboardToThumbCoords(Vector3 keyboardPos, Vector3 turnDesired)
	{
		if (keyboardPos == Vector3.zero) return turnDesired;

		keyboardPos.x *= joyStickRect.width / 2.0f;
		keyboardPos.y *= joyStickRect.height / 2.0f;

		// y is subtracted because GUI y grows downward. The clamp keeps the point inside the base:
		// with a 180-wide base, x = 1 maps to the centre plus 90, clamped to the left edge plus
		// 179.
		keyboardPos.x = Mathf.Clamp(joyStickRect.center.x + keyboardPos.x, joyStickRect.x, joyStickRect.x + joyStickRect.width - 1);
		keyboardPos.y = Mathf.Clamp(joyStickRect.center.y - keyboardPos.y, joyStickRect.y, joyStickRect.y + joyStickRect.height - 1);

		bool joystickTouched = false;
		return ProcessInputToThumbControl(keyboardPos, turnDesired, out joystickTouched);
	}

	/// <summary>
	/// Tests every live touch against the stick. The last touch whose result differs from zero
	/// wins, and joystickTouched is set if any touch landed in the catch area.
	/// </summary>
	public Vector3 ProcessTouchToThumbControl(out bool joystickTouched)
	{
		joystickTouched = false;

		if (Input.touchCount == 0) return Vector3.zero;

		Vector3 before = Vector3.zero;
		Vector3 returnValue = before;

		foreach (Touch touch in Input.touches)
		{
			if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
			{
				bool t = false;
				Vector3 pos = new Vector3(touch.position.x, Screen.height - touch.position.y, 0);
				Vector3 result = ProcessInputToThumbControl(pos, before, out t);
				if (t) joystickTouched = true;
				if (result != before)
				{
					returnValue = result;
				}
			}
		}

		return returnValue;
	}

	/// <summary>
	/// Tests only while mouse button 0 is held; otherwise turnDesired is returned unchanged.
	/// </summary>
	public Vector3 ProcessMouseToThumbControl(Vector3 turnDesired)
	{
		if (!Input.GetMouseButton(0)) return turnDesired;

		Vector3 pos = new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, 0);
		bool b = false;
		return ProcessInputToThumbControl(pos, turnDesired, out b);
	}

	/// <summary>
	/// Converts a GUI-space point inside the catch area into a deflection clamped to the unit
	/// circle, keeping turnDesired.z. Points outside return turnDesired unchanged.
	/// </summary>
	public Vector3 ProcessInputToThumbControl(Vector3 inputPos, Vector3 turnDesired, out bool joystickTouched)
	{
		joystickTouched = false;

		Vector2 pos = new Vector2(inputPos.x, inputPos.y);
		// inputPos.z fills in z only when turnDesired has none.
		if (inputPos.z != 0.0f && turnDesired.z == 0.0f) turnDesired.z = inputPos.z;

		if (!joyStickRectFudge.Contains(pos))
		{
			joystickTouched = false;
			return turnDesired;
		}

		joystickTouched = true;
		float radius = joyStickRect.width / 2.0f;
		// The offset is taken from the visible base's centre, not the larger catch area, so the
		// same point gives the same deflection at any catch size.
		Vector2 dif = pos - joyStickRect.center;
		if (options.helmYAxis < 0)
		{
			dif.y *= -1.0f;
		}

		// Points past the rim are pulled back onto it along the same angle. With radius 90 and an
		// offset of (45, 180), the magnitude is 185.5, which becomes (21.8, 87.3).
		if (dif.magnitude > radius)
		{
			float angle = Mathf.Atan2(dif.y, dif.x);
			dif.x = Mathf.Cos(angle) * radius;
			dif.y = Mathf.Sin(angle) * radius;
		}

		// Dividing by the radius maps the rim to 1, so the example above returns (0.24, 0.97, z).
		Vector3 returnValue = new Vector3(dif.x / radius, dif.y / radius, turnDesired.z);
		return returnValue;
	}

	/// <summary>
	/// Same as HandleJoystick but reads the right stick's vertical axis.
	/// </summary>
	public int HandleRightJoystick(int index, string[] menuList)
	{
		float y = joystick.rightStick.y;
		return HandleJoystick(y, index, menuList);
	}

	public int HandleJoystick(int index, string[] menuList)
	{
		float y = joystick.leftStick.y;
		return HandleJoystick(y, index, menuList);
	}

	/// <summary>
	/// Moves a menu focus index with the stick and focuses the control named at that index. The
	/// index is returned unchanged unless the joystick is enabled, isOuya is set and the list is
	/// non-empty.
	/// </summary>
	private int HandleJoystick(float y, int index, string[] menuList)
	{
		if (!JoystickEnabled()) return index;
		if (!dalvevikGlobal.isOuya) return index;
		if (menuList == null) return index;
		if (menuList.Length == 0) return index;

		// An index left over from a longer list wraps to the first entry.
		if (index >= menuList.Length) index = 0;
		try
		{
			GUI.FocusControl(menuList[index]);
		}
		catch
		{
		}

		// Pushing up moves toward the start. At index 0 it stays put with no sound, but still
		// starts the repeat delay.
		if (y > 0.0f && joystickDelayLeft == 0.0f)
		{
			joystickDelayLeft = joystickDelay;
			index--;
			if (index < 0)
			{
				index = 0;
			}
			else
			{
				dalvevikGlobal.PlayButtonPress();
			}
		}

		// Down is bounded the same way: with four entries, index 3 stays at 3.
		if (y < 0.0f && joystickDelayLeft == 0.0f)
		{
			joystickDelayLeft = joystickDelay;
			index++;
			if (index >= menuList.Length)
			{
				index = menuList.Length - 1;
			}
			else
			{
				dalvevikGlobal.PlayButtonPress();
			}
		}

		return index;
	}

	/// <summary>
	/// False until the scene joystick has been found, which Update retries each frame.
	/// </summary>
	public bool JoystickEnabled()
	{
		if (joystick == null) return false;
		return joystick.joystickEnabled;
	}

	/// <summary>
	/// Called once per console row with that row's control name, console type and assigned player,
	/// so the caller draws its own selection button.
	/// </summary>
	public delegate void drawPopupButtonDelegate(string controlName, ShipConsole.ConsoleType consoleType, string playerName);
	public delegate void drawPopupButtonCancelDelegate();

	/// <summary>
	/// Draws the crew popup: one row per console showing the player and the caller's button, then a
	/// Cancel button. Joystick focus moves through the entries of consolePopupList. Call it every
	/// OnGUI while displayConsolePopup is set.
	/// </summary>
	public void DisplayConsoleSwitchesPopup(dalvevikInterface.InterfaceType interfaceType, drawPopupButtonDelegate DrawPopupButton, drawPopupButtonCancelDelegate DrawPopupCancel, dalvevikTeam team, bool tryRightStick, bool noCaptain)
	{
		// A null team becomes an empty one, so the row labels and the ship type checks below still
		// have an object to read.
		if (team == null) team = new dalvevikTeam();

		if (interfaceType == dalvevikInterface.InterfaceType.Solo)
		{
			consolePopupList = consolePopupListSolo;
		}
		if (interfaceType == dalvevikInterface.InterfaceType.Duet)
		{
			consolePopupList = consolePopupListDuet;
		}
		if (interfaceType == dalvevikInterface.InterfaceType.Trio)
		{
			consolePopupList = consolePopupListTrio;
		}
		// Quartet ships whose type starts with Yellow or Blue have Science in place of Engineering
		// in the navigation order.
		if (interfaceType == dalvevikInterface.InterfaceType.Quartet)
		{
			consolePopupList = consolePopupListQuartet;
			if (team.shipType.StartsWith("Yellow"))
			{
				consolePopupList = consolePopupListQuartet2;
			}
			if (team.shipType.StartsWith("Blue"))
			{
				consolePopupList = consolePopupListQuartet2;
			}
		}
		if (interfaceType == dalvevikInterface.InterfaceType.Quintet)
		{
			consolePopupList = consolePopupListQuintet;
		}

		// The index is checked after the list swap, since the new list may be shorter.
		if (consolePopupListIndex >= consolePopupList.Length) consolePopupListIndex = 0;

		// Without a captain slot, focus starts on the second entry.
		if (noCaptain && consolePopupListIndex == 0)
		{
			consolePopupListIndex = 1;
		}

		// Rows for consoles that the interface type does not light are drawn at 30% opacity; they
		// are still drawn and still get their buttons.
		Color buttonNormal = Color.white;
		buttonNormal.a = 0.3f;

		bool aButtonPressed = false;

		BlackOut(0.5f);
		float mPopupWidth = 940.0f * xScale;
		float mPopupHeight = 940.0f * yScale;
		float mPopupTextWidth = 320.0f * xScale;
		
		Texture2D popTexture = roundRectGrid;
		Color popColor = colorBlue;

		GUIStyle crewStyle = normalTextCentered;
		GUIStyle titlesStyle = normalTextCentered;
		Color consoleColor = colorBlue;
		consoleColor.a = 0.8f;

		// The popup is a 940-design-pixel square centred on screen. Its background is scaled to
		// fit, keeping its aspect.
		Rect r = new Rect(Screen.width / 2 - mPopupWidth / 2, Screen.height / 2 - mPopupHeight / 2, mPopupWidth, mPopupHeight);
		GUI.color = consoleColor;
		GUI.DrawTexture(r, popTexture, ScaleMode.ScaleToFit);
		GUI.color = Color.white;

		GUILayout.BeginArea(r);
		GUILayout.Space(40.0f * yScale);
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayoutLabel("Crew", largeHeading);
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		float buffer = 80.0f * xScale;
		GUILayout.Space(80.0f * yScale);
		GUILayout.BeginHorizontal();
		GUILayout.Space(buffer);
		GUILayout.BeginVertical();

		int square = (int)(80.0f * yScale);
		float bufferHeight = 20.0f * yScale;

		// A space sized 80 design pixels, appended to labels so every row is as tall as the
		// caller's square buttons.
		string square2 = "<size=" + square + "> </size>";
		Rect editRect = new Rect(0.0f, 0.0f, r.width, r.height);
		GUIStyle furStyle = normalText;
		string tt = string.Empty;

		GUILayout.BeginHorizontal();
		GUILayoutLabel("Captain" + square2, furStyle, GUILayout.Width(mPopupTextWidth));
		// ShowPlayerGUI ends with a newline, and replacing it with the sizing space keeps the row
		// on one line.
		GUILayoutLabel(ShowPlayerGUI("Captain", team.captain).Replace("\n", square2), furStyle);
		DrawPopupButton("btnConsolePopupCaptain", ShipConsole.ConsoleType.Captain, team.captain);
		GUILayout.EndHorizontal();

		GUILayout.Space(bufferHeight);

		if (interfaceType == dalvevikInterface.InterfaceType.Quintet)
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = buttonNormal;
		}
		GUILayout.BeginHorizontal();
		GUILayoutLabel("<color=#aaaa00>Helm</color>" + square2, furStyle, GUILayout.Width(mPopupTextWidth));
		GUILayoutLabel(ShowPlayerGUI("Helm", team.helm).Replace("\n", square2), furStyle);
		DrawPopupButton("btnConsolePopupHelm", ShipConsole.ConsoleType.Helm, team.helm);
		GUILayout.EndHorizontal();

		GUILayout.Space(bufferHeight);

		if (interfaceType == dalvevikInterface.InterfaceType.Duet || interfaceType == dalvevikInterface.InterfaceType.Quintet)
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = buttonNormal;
		}
		GUILayout.BeginHorizontal();
		GUILayoutLabel("<color=#aa0000>Tactical</color>" + square2, furStyle, GUILayout.Width(mPopupTextWidth));
		GUILayoutLabel(ShowPlayerGUI("Tactical", team.tactical).Replace("\n", square2), furStyle);
		DrawPopupButton("btnConsolePopupTactical", ShipConsole.ConsoleType.Tactical, team.tactical);
		GUILayout.EndHorizontal();

		GUILayout.Space(bufferHeight);

		if (interfaceType == dalvevikInterface.InterfaceType.Trio || interfaceType == dalvevikInterface.InterfaceType.Quintet)
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = buttonNormal;
		}
		GUILayout.BeginHorizontal();
		GUILayoutLabel("<color=#00aa00>Engineering</color>" + square2, furStyle, GUILayout.Width(mPopupTextWidth));
		GUILayoutLabel(ShowPlayerGUI("Engineering", team.engineering).Replace("\n", square2), furStyle);
		DrawPopupButton("btnConsolePopupEngineering", ShipConsole.ConsoleType.Engineering, team.engineering);
		GUILayout.EndHorizontal();

		// GUI.color is not reset before the Science row, so it keeps the Engineering row's tint.
		GUILayout.Space(bufferHeight); GUILayout.BeginHorizontal();
		GUILayoutLabel("<color=#00c6ff>Science</color>" + square2, furStyle, GUILayout.Width(mPopupTextWidth));
		GUILayoutLabel(ShowPlayerGUI("Science", team.science).Replace("\n", square2), furStyle);
		DrawPopupButton("btnConsolePopupScience", ShipConsole.ConsoleType.Science, team.science);
		GUILayout.EndHorizontal();
		GUI.color = Color.white;

		GUILayout.EndVertical();

		GUILayout.Space(buffer);
		GUILayout.EndHorizontal();
		GUI.color = Color.white;

		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		// A counts as cancel only while focus is on the Close entry. B cancels from anywhere.
		aButtonPressed = false;
		if (consolePopupList[consolePopupListIndex] == "btnConsolePopupClose")
		{
			if (joystick.AButtonPressed()) aButtonPressed = true;
		}

		// Names the Cancel button so GUI.FocusControl in HandleJoystick can reach it as the Close
		// entry.
		GUI.SetNextControlName("btnConsolePopupClose");
		if (RedMediumButton("Cancel", r)
			|| aButtonPressed
			|| joystick.BButtonPressed()
		   )
		{
			dalvevikGlobal.PlayButtonPress();
			displayConsolePopup = false;
			if (DrawPopupCancel != null) DrawPopupCancel();
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.Space(40.0f * yScale);
		GUILayout.EndArea();

		// Navigation runs after the area is closed, so a stick move changes focus for the next
		// frame. The right stick can move it a second step in the same frame.
		consolePopupListIndex = HandleJoystick(consolePopupListIndex, consolePopupList);
		if (tryRightStick)
		{
			consolePopupListIndex = HandleRightJoystick(consolePopupListIndex, consolePopupList);
		}
	}

	/// <summary>
	/// Produces an HTML span, while ShowPlayerGUI below produces a Unity rich-text color tag. Both
	/// end with a newline, and both show a translated grey "(none)" for an empty name.
	/// </summary>
	public string ShowPlayer(string station, string playerName)
	{
		if (playerName == string.Empty) return "<span style=\"color:#888888;\">" + LanguageFilter("(none)") + "</span>\n";

		return playerName + "\n";
	}

	public string ShowPlayerGUI(string station, string playerName)
	{
		if (playerName == string.Empty) return "<color=#888888>" + LanguageFilter("(none)") + "</color>\n";

		return playerName + "\n";
	}

	/// <summary>
	/// Exact tag match only. Unknown tags are white, and enemy and ally player tags share the red
	/// and green entries.
	/// </summary>
	public static Color TagColor(string tag)
	{
		if (tag == "LocalPlayer") return new Color(0.0f, 1.0f, 0.0f, 1.0f);
		if (tag == "SpaceStation") return orange;
		if (tag == "AIAlly") return yellow;
		if (tag == "AIEnemy") return purple;
		if (tag == "EnemyPlayer") return red;
		if (tag == "PVPPlayer") return red;
		if (tag == "AllyPlayer") return green;
		if (tag == "NOPVPPlayer") return green;

		return Color.white;
	}

	/// <summary>
	/// Each channel is scaled by dim and truncated. colorBlue with dim 0.5 gives 0, 99, 127,
	/// printed as "#00637f". Values of dim above 1 can push a channel past 255, which then prints
	/// as three hex digits.
	/// </summary>
	public static string ColorToHex(Color c, float dim)
	{
		return "#" + string.Format("{0:x2}{1:x2}{2:x2}",
		                           (int)(c.r * 255 * dim),
		                           (int)(c.g * 255 * dim),
		                           (int)(c.b * 255 * dim)
		                          );
	}

	/// <summary>
	/// Truncates each channel: 0.78 * 255 = 198.9 becomes c6, so colorBlue prints as "#00c6ff".
	/// Alpha is dropped.
	/// </summary>
	public static string ColorToHex(Color c)
	{
		return "#" + string.Format("{0:x2}{1:x2}{2:x2}",
		                           (int)(c.r * 255),
		                           (int)(c.g * 255),
		                           (int)(c.b * 255)
		                          );
	}

	/// <summary>
	/// Strips "#" and lower-cases the rest before parsing. Alpha stays 1 from Color.white.
	/// </summary>
	public static Color HexToColor(string hex)
	{
		Color color = Color.white;
		hex = hex.Replace("#", string.Empty).ToLower();
		// Short input is doubled, then padded with zeros if still short: "f0" becomes "f0f0", then
		// "f0f0000000", giving red and green of 240/255 and blue of 0.
		if (hex.Length < 6) hex += hex;
		if (hex.Length < 6) hex += "000000";

		color.r = FromHex(hex.Substring(0, 2));
		color.g = FromHex(hex.Substring(2, 2));
		color.b = FromHex(hex.Substring(4, 2));

		return color;
	}

	/// <summary>
	/// Parses two hex digits into 0 to 1: "c6" is 12 * 16 + 6 = 198, and 198 / 255 is about 0.78.
	/// </summary>
	private static float FromHex(string s)
	{
		int i1 = HexToInt(s.Substring(0, 1));
		int i2 = HexToInt(s.Substring(1, 1));
		float val = (i1 * 16) + i2;
		return (val / 255.0f);
	}

	/// <summary>
	/// Letters a to f are matched here in lower case, which HexToColor guarantees; digits go
	/// through CheckInt.
	/// </summary>
	private static int HexToInt(string s)
	{
		if (s == "a") return 10;
		if (s == "b") return 11;
		if (s == "c") return 12;
		if (s == "d") return 13;
		if (s == "e") return 14;
		if (s == "f") return 15;

		return dalvevikGlobalVariables.CheckInt(s);
	}

	/// <summary>
	/// Gives the canvas a camera from the object tagged UICamera if it has none, then clones the
	/// label prefab under UICanvas and hands it this helper and the stats.
	/// </summary>
	public dalvevikUITextLabelController BuildLabel(dalvevikStats stats)
	{
		if (canvas.worldCamera == null)
		{
			GameObject go = GameObject.FindGameObjectWithTag("UICamera");
			if (go != null)
			{
				canvas.worldCamera = go.GetComponent<Camera>();
			}
		}

		// Position, rotation and scale are reset after parenting, so the new label starts at the
		// canvas origin at unit scale whatever the prefab held.
		GameObject newGo = (GameObject)Instantiate(UITextLabel, Vector3.zero, Quaternion.identity);
		newGo.transform.parent = UICanvas.transform;
		newGo.transform.localPosition = Vector3.zero;
		newGo.transform.localRotation = Quaternion.identity;
		RectTransform rt = newGo.GetComponent<RectTransform>();
		rt.position = Vector3.zero;
		rt.localPosition = Vector3.zero;
		rt.localScale = Vector3.one;
		dalvevikUITextLabelController lc = newGo.GetComponent<dalvevikUITextLabelController>();
		lc.Setup(this, stats);
		return lc;
	}

    /// <summary>
    /// Height reserved at the bottom: 340 design pixels, or 280 on screens under 700 pixels high.
    /// At yScale 0.5 that is 170 or 140.
    /// </summary>
    public float BottomHeight()
    {
        float skinner = 340 * yScale;
        if (Screen.height < 700) skinner = 280 * yScale;

        return skinner;
    }
}
