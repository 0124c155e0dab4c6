/*
 * Captures Unity log messages into a bounded list and shows them, along with several diagnostic
 * screens, in one IMGUI window drawn over the running game. A single scene instance is reached
 * through the static Instance property, which also subscribes it to
 * Application.logMessageReceived; every public static call forwards to that instance or does
 * nothing when there is none. The live screen is held in two delegate fields: m_UpdateScreen runs
 * from Update, and m_DrawScreen is the window body that OnGUI hands to GUI.Window. Each Init_
 * method swaps both fields and sizes m_WindowRect, and most screens' close buttons return to
 * Init_Menu or to the hidden Init_Inital state. While hidden, Update_Inital waits for a
 * three-finger edge touch or Right Alt plus 0, and the helper overlay chains its per-frame work
 * into a multicast delegate whose last member consumes each elapsed second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

/// <summary>
/// MoonBug
/// 
/// simple way to log and alert exceptions and add popup layer that can ‘see things’ unlike the existing consoles
/// </summary>
[ExecuteInEditMode]
public class MoonBug : MonoBehaviour
{
	/// <summary>
	/// Besides user buttons, this type is also the exit callback passed to TopBar, so any
	/// parameterless method can serve as a screen's close action.
	/// </summary>
	public delegate void CustomFunctionCallback();
	public delegate void CustomToggleCallback(bool lState);
	public delegate void CustomVariablesCallback(float lValue);

	/// <summary>
	/// _State only accepts a change while the current state is Passive. On installs the open
	/// gesture at Start, and Off makes InitMoonBug skip creating the log list and subscribing to
	/// Unity's log callback.
	/// </summary>
	public enum eBehaviors { Passive, On, Off };
	[SerializeField]
	private eBehaviors m_State = eBehaviors.On;

	[Header("~ Console ~")]
	[SerializeField]
	private int m_MaxLogs = 500;
	public enum eLogPassage { None, Time, Frame }
	[SerializeField]	
	private eLogPassage m_LogPassage = eLogPassage.Time;

	/// <summary>
	/// The first five members are in the same order as UnityEngine.LogType, which lets
	/// UnityLogCallback cast one to the other. Marker is only produced by the console's Marker
	/// button. Each member's index is also the bit it owns in m_FilterType.
	/// </summary>
	public enum LogType { Error, Assert, Warning, Log, Exception, Marker }

	[SerializeField]
	private UnityEngine.GUISkin m_Skin;
	[SerializeField]
	private bool m_ForceToConsole;
	[SerializeField]
	private bool m_TimeControls;
	[SerializeField]
	private bool m_GameTime;
	[SerializeField]
	private bool m_Memory;
	[SerializeField]
	private bool m_Position;
	[SerializeField]
	private bool m_Timer;
	[SerializeField]
	private bool m_Custom;
	[SerializeField]
	private bool m_Screenshot;
	[Header("~ Helpers ~")]
	[SerializeField]
	private bool m_FPS = true;

	[Header("~ EMail ~")]
	[SerializeField]
	private string m_DefaultEmailAddress = "";
	[SerializeField]
	private string m_DefaultSubject = "";

	public const string m_MoonBugVersion = "MoonBug v1.26";

	/// <summary>
	/// Holds the bracketed tag names seen in log text. The tag at list index i owns bit i+1 of a
	/// log's page mask, and bit 0 marks untagged logs. The list stops growing at 31 names so the
	/// shifts stay within an int.
	/// </summary>
	private List<string> m_PageList = new List<string>();
	/// <summary>
	/// This is the body of the current window; when it is null, OnGUI draws nothing. Every screen
	/// change is made by swapping this field.
	/// </summary>
	private GUI.WindowFunction m_DrawScreen;
	/// <summary>
	/// Holds the window and update hook that were live before a screenshot, so HelpersScreenshotEnd
	/// can put them back.
	/// </summary>
	private GUI.WindowFunction m_OldDrawScreen;
	/// <summary>
	/// A multicast list built by Init_Helpers. Draw_Helpers invokes it, so the sections appear in
	/// the order they were added.
	/// </summary>
	private DrawScreen m_DrawSubScreen;
	/// <summary>
	/// The per-frame hook called from Update. It is null on most screens, Update_Inital while
	/// hidden, and a helper chain on the overlay.
	/// </summary>
	private UpdateScreen m_UpdateScreen;
	private UpdateScreen m_OldUpdateScreen;
	private int m_ScreenWidth;
	private int m_ScreenHeight;
	private int m_ButtonWidth;
	private int m_ButtonHalf;
	/// <summary>
	/// Set whenever content changes. CalculateWindowSize clears it on the next repaint after
	/// fitting the window height to the laid-out content.
	/// </summary>
	private bool m_CalculateSize;
	private bool m_CalculateViewSize;
	private Rect m_ScrollPosRect;
	private Rect m_ScrollViewRect;
	private Vector2 m_ScrollPos;
	private Vector2 m_EditorScrollPos;
	private Rect m_WindowRect;
	/// <summary>
	/// Position and size of the collapsed title bar drawn while m_Minimum is set. Its x and y are
	/// copied back when the window is restored.
	/// </summary>
	private Rect m_OLDWindowRect;
	private Rect m_TitleRect;
	private Rect m_ExitRect;
	private Rect m_OptionRect;
	private Rect m_MinimumRect;
	/// <summary>
	/// When true, the console is an 80% by 50% draggable window; when false, it fills the scaled
	/// screen and cannot be dragged.
	/// </summary>
	private bool m_Compact;
	private Color m_BackgroundColor;
	/// <summary>
	/// Width of the screen edge band used by the open gesture: 10% of the smaller screen side, for
	/// example 108 pixels on 1080x1920.
	/// </summary>
	private float m_TouchThreshold;
	/// <summary>
	/// A uniform scale applied to all GUI drawing, so layout happens in the virtual size held in
	/// m_ScreenWidth and m_ScreenHeight.
	/// </summary>
	private Matrix4x4 m_Matrix;
	private int m_Frames;
	/// <summary>
	/// Unscaled seconds gathered since the last per-second helper update. Update_HelperEnd
	/// subtracts one second when it crosses, and keeps the remainder.
	/// </summary>
	private float m_Timeleft;
	private float m_MaxFPS;
	private float m_FPSCount;
	private float m_FPSTotal;
	private string m_fpsCurrentString = "";
	private string m_fpsMinString = "";
	private string m_fpsMaxString = "";
	private string m_fpsAverageString = "";
	/// <summary>
	/// Starts at 100 so that any first sample below it becomes the minimum. A first sample above
	/// 100 does not, and then only the maximum moves.
	/// </summary>
	private float m_MinFPS = 100f;
	private string m_MemString1 = "";
	private string m_MemString2 = "";
	/// <summary>
	/// Shared by the frame-step time control and the screenshot sequence. Both store a frame number
	/// here and compare it with Time.frameCount.
	/// </summary>
	private int m_TimeStep;
	/// <summary>
	/// These are start times for the three game-time stopwatches, in realtime seconds. Each button
	/// press resets one of them to now.
	/// </summary>
	private float m_GameDateTime1;
	private float m_GameDateTime2;
	private float m_GameDateTime3;
	private string m_GameTimeString1 = "";
	private string m_GameTimeString2 = "";
	private string m_GameTimeString3 = "";
	private List<CodeTimer> m_CodeTimer;
	private List<string> m_CustomText;
	private Dictionary<int, CustomFunction> m_CustomFunctions;
	private Dictionary<int, CustomToggles> m_CustomToggles;
	private Dictionary<int, CustomVariables> m_CustomVariables;
	/// <summary>
	/// Increments after each Marker line, so the markers read 0, 1, 2 and so on.
	/// </summary>
	private int m_Marker;
	private bool m_PauseLog;
	private bool m_ExceptionPopup;
	private bool m_ExceptionHalt;
	private ConsoleLog m_ExceptionLog;
	/// <summary>
	/// Used as a ring once it is full. Together with m_LoopLogIndex it defines the oldest-to-newest
	/// order that the console and the e-mail both walk.
	/// </summary>
	private List<ConsoleLog> m_ConsoleLog;
	private bool m_ListFull = false;
	/// <summary>
	/// Stays 0 until the list is full. After that it is the next slot to overwrite, which is also
	/// the oldest entry. For example, with 500 slots and 503 logs it is 3, so slots 3 to 499 are
	/// older than slots 0 to 2.
	/// </summary>
	private int m_LoopLogIndex;
	/// <summary>
	/// A bit per LogType value; -1 sets every bit, so all types show.
	/// </summary>
	private int m_FilterType = -1;
	/// <summary>
	/// A page mask tested against each log's m_Page. Starting at 1 shows only untagged logs, so a
	/// log that carries only a tag such as "[AI]" stays hidden until its page is enabled.
	/// </summary>
	private int m_Filter = 1;
	private int m_ToolbarIndex = 0;
	private int m_SubToolbarIndex = 0;
	private string[] m_MenuToolbarLabels = new string[] {"Main", "Helper", "Quality", "User"};
	private string[] m_UserToolbarLabels = new string[] {"Function", "Toggle", "Variable"};
	private string[] m_SystemToolbarLabels = new string[] {"Unity", "OS", "Device"};
	private string[] m_LogToolbarLabels = new string[] {"Console", "Filter", "Search"};
	private string[] m_ApplicationToolbarLabels = new string[] {"Page 0", "Page 1", "Page 2"};
	private string[] m_ProfilerToolbarLabels = new string[] {"Delta Time", "Render", "Other"};
	private List<Transform> m_RootTransformList;
	private Transform m_SelectedTransfrom;
	/// <summary>
	/// The selected transform at each depth of the hierarchy tree. Index 0 is the selected root,
	/// and Draw_Children only expands the child stored for its level.
	/// </summary>
	private List<Transform> m_HierarchySelection;
	private bool m_HierarchyTransformLocal = true;
	/// <summary>
	/// Holds three pages of free text filled by ApplicationData and shown by the Application
	/// screen's tabs. A page stays null until its first line arrives.
	/// </summary>
	private List<string>[] m_ApplicationList = new List<string>[3];
	/// <summary>
	/// The virtual screen width the GUI is scaled to. A smaller value gives a larger scale, so the
	/// "+2" button (500) makes the UI biggest.
	/// </summary>
	private int m_ScreenScaleWidth = 700;
	private int m_ScaleScreenshot;
	private bool m_Profiler;
	/// <summary>
	/// Two 128-slot rings of frame delta times and GUI times. Both are indexed by m_ProfilerIndex
	/// and created by Profiler_Init.
	/// </summary>
	private float[] m_ProfilerFrames;
	private float[] m_ProfilerRenderFrames;
	private int m_ProfilerIndex;
	private float m_ProfilerRenderTime;
	private float m_SectionHeight;
	private float m_SectionScale;
	private float m_SectionMax;
	private float m_SectionRenderScale;
	private float m_SectionRenderMax;
	private int m_BarWidth;
	private bool m_Minimum;
	/// <summary>
	/// Each member name must match a UnityEngine type name, because ObjectsRefresh looks the types
	/// up by name. _MAX is the count of types and is also the loop bound.
	/// </summary>
	private enum eObjectTypes 
	{
		AnimationClip, AssetBundle, AudioClip, AudioSource, Camera, Font, Material, Mesh, MeshCollider, RenderTexture,
		Shader, SkinnedMeshRenderer, Sprite, Texture, _MAX
	}
	/// <summary>
	/// Holds one list per eObjectTypes member, in enum order, so m_ObjectStore[(int)type] is that
	/// type's list.
	/// </summary>
	private List<List<Object>> m_ObjectStore;
	private bool m_ObjectDisplayType;
	private eObjectTypes m_ObjectType = eObjectTypes.AnimationClip;

	/// <summary>
	/// Set by InitMoonBug. All static entry points go through Instance, which reads this field.
	/// </summary>
	private static MoonBug m_Instance = null;
	private static Color m_ErrorLOGColor = Color.red;
	private static Color m_ExceptionLOGColor = Color.magenta;
	private static Color m_AssertLOGColor = Color.red;
	private static Color m_WarningLOGColor = Color.yellow;
	private static Color m_NormalLOGColor = Color.white;
	private static Color m_MarkerLOGColor = Color.green;
	private static Color m_PageLOGColor = Color.white * 0.9f;
	private static Color m_WhiteColor = Color.white;
	private static Color m_RedColor = Color.red;
	private static Color m_YellowColor = Color.yellow;
	private static Color m_GreenColor = Color.green;	
	/// <summary>
	/// Appends one log to the body built so far, giving for example
	/// "...\n12.34:&lt;Error&gt;message".
	/// </summary>
	private const string EMAIL_FORMAT_LOG = "{0}\n{1}:<{2}>{3}";
	private const string LOG_DISPLAY_FORMAT = "{0} ~ {1}";
	private const string UNITY_LOG_DISPLAY_FORMAT = "{0}: {1}";

	/// <summary>
	/// These m_t fields are scratch values reused by several methods. Each method sets them before
	/// use, so they carry nothing between calls.
	/// </summary>
	private int m_tPos;
	private int m_tCount;
	private bool m_tNoData;
	private int m_tPageBits;
	private int m_tLenght;
	private bool m_tTouchActive = true;
	private Vector3 m_tScale = Vector3.one;
	private string m_tPageName = "";

	// ~~~~~~~~~~ Log ~~~~~~~~~~
	public static void Log(string message, bool lConsole = false)
	{ 
		// With an active instance and no forcing, the text goes straight to UnityLogCallback with
		// an empty stack, so it shows only in this list. Otherwise Debug.Log sends it to Unity's
		// console, and the log subscription adds it here as well when an instance is listening.
		if (Instance != null && (Instance.m_ForceToConsole == false) && (lConsole == false)) {
			Instance.UnityLogCallback(message, "", UnityEngine.LogType.Log);
			return;
		}
		Debug.Log(message);
	}

	public static void LogError(string message, bool lConsole = false)
	{ 
		if (Instance != null && (Instance.m_ForceToConsole == false) && (lConsole == false)) {
			Instance.UnityLogCallback(message, "", UnityEngine.LogType.Error);
			return;
		}
		Debug.LogError(message);
	}

	public static void LogException(System.Exception exception, bool lConsole = false)
	{ 
		if (Instance != null && (Instance.m_ForceToConsole == false) && (lConsole == false)) {
			// Only the exception's Message is kept on this path. The stack trace is kept only when
			// the exception goes through Debug.LogException.
			Instance.UnityLogCallback(exception.Message, "", UnityEngine.LogType.Exception);
			return;
		}
		Debug.LogException(exception);
	}

	public static void LogWarning(string message, bool lConsole = false)
	{ 
		if (Instance != null && (Instance.m_ForceToConsole == false) && (lConsole == false)) {
			Instance.UnityLogCallback(message, "", UnityEngine.LogType.Warning);
			return;
		}
		Debug.LogWarning(message);
	}

	// ~~~~~~~~~~ Custom Debug Functions ~~~~~~~~~~
	public static int AddFunction(int lID, string lName, CustomFunctionCallback lCallback)
	{
		if (Instance != null) {
			// Passing -1 as the ID asks for an automatic key. The returned key is the handle for
			// RemoveFunction, and -1 comes back when there is no instance.
			return(Instance._AddFunction(lID, lName, lCallback));
		} 
		return(-1); //system not started
	}
	
	public static void RemoveFunction(int lID)
	{
		if (Instance != null) {
			Instance._RemoveFunction(lID);
		} 
	}

	public static void RemoveAllFunctions()
	{
		if (Instance != null) {
			Instance._RemoveAllFunctions();
		} 
	}
	
	public static void CallFunction(string lName)
	{
		if (Instance != null) {
			// Runs the callback of the first registered function whose display name matches, in
			// the dictionary's enumeration order.
			Instance._CallFunction(lName);
		} 
	}

	// ~~~~~~~~~~ Custom Debug Toggles ~~~~~~~~~~
	public static int AddToggle(int lID, string lName, bool lState, CustomToggleCallback lCallback)
	{
		if (Instance != null) {
			// Reusing an ID replaces the toggle's name, state and callback instead of adding a
			// second toggle.
			return(Instance._AddToggle(lID, lName, lState, lCallback));
		}
		return(-1); //system not started
	}
	
	public static void RemoveToggle(int lID)
	{
		if (Instance != null) {
			Instance._RemoveToggle(lID);
		} 
	}

	public static void RemoveAllToggles()
	{
		if (Instance != null) {
			Instance._RemoveAllToggles();
		} 
	}

	// ~~~~~~~~~~ Custom Debug Variable ~~~~~~~~~~
	public static int AddVariable(int lIndex, string lText, float lValue, float lMin, float lMax, CustomVariablesCallback lCallback)
	{
		if (Instance != null) {
			// The value is shown on a slider from lMin to lMax in the User menu, and the callback
			// fires each time the slider moves it.
			return(Instance._CustomVariable(lIndex, lText, lValue, lMin, lMax, lCallback));
		} 
		return(-1); //system not started
	}

	public static void RemoveVariable(int lID)
	{
		if (Instance != null) {
			Instance._RemoveVariable(lID);
		} 
	}
	
	public static void RemoveAllVariables()
	{
		if (Instance != null) {
			Instance._RemoveAllVariables();
		} 
	}

	// ~~~~~~~~~~ Code Timers ~~~~~~~~~~
	public static void StartTimer(int lTimerIndex)
	{
		if (Instance != null) {
			// Only indices 0 to 4 exist. Others are ignored, and EndTimer with the same index
			// records the elapsed time.
			Instance._StartTimer( lTimerIndex );
		} 
	}

	public static void EndTimer(int lTimerIndex)
	{
		if (Instance != null) {
			Instance._EndTimer( lTimerIndex );
		} 
	}

	// ~~~~~~~~~~ Custom Text ~~~~~~~~~~
	public static int CustomText(int lIndex, string lText)
	{
		if (Instance != null) {
			// There are six text slots, 0 to 5. The text shows in the overlay's Custom Text
			// section, and an index past the end returns 0 without storing.
			return(Instance._CustomText(lIndex, lText));
		} 
		return(-1); // system not started
	}

	// ~~~~~~~~~~ State ~~~~~~~~~~
	public static void State(eBehaviors lState)
	{
		if (Instance != null) {
			// This has an effect only while the component is still Passive; once it is On or Off,
			// the call is ignored.
			Instance._State( lState );
		} 
	}

	// ~~~~~~~~~~ Editor Only ~~~~~~~~~~
	public static void EditorDrawHelper()
	{
		if (Instance != null) {
			// Lets a caller outside the game window draw the time-scale controls with the
			// instance's state.
			Instance.Draw_HelpersTimeControls();
		}
	}

	public static bool EditorUpdateHelper()
	{
		// Runs the same sequence as the overlay's FPS and game-time chain, ending with the call
		// that consumes the second. It returns true on the call where a full second had built up.
		if (Instance != null) {
			Instance.Update_HelperStart();
			Instance.Update_HelperFPS();
			Instance.Update_HelpersGameTime();
			return(Instance.Update_HelperEnd());
		}
		return(false);
	}

	public static bool EditorUserMenu(float lWidth)
	{
		if (Instance != null) {
		    // Uses its own scroll position, so scrolling here does not move the in-game User tab.
		    Instance.m_SubToolbarIndex = GUILayout.Toolbar(Instance.m_SubToolbarIndex, Instance.m_UserToolbarLabels);
			GUILayout.Space(2);
			Instance.m_EditorScrollPos = GUILayout.BeginScrollView(Instance.m_EditorScrollPos);
			Instance.UserMenuTabs(lWidth);
			GUILayout.EndScrollView();
			return(true);
		}
		return(false);
	}

	public static bool EditorScreenshot()
	{
		if (Instance != null) {
			// The screenshot buttons hide the in-game window for a frame through
			// HelpersInitScreenshot, whichever GUI calls this.
			Instance.Draw_HelpersScreenshot();
			return(true);
		}
		return(false);
	}

	// ~~~~~~~~~~ Version Data ~~~~~~~~~~
	public static void ApplicationData(int lPage, string lDate)
	{
		if (Instance != null) {
			// Adds one line to page lPage (0 to 2) of the Application screen. Larger page numbers
			// are ignored.
			Instance._ApplicationData( lPage, lDate );
		} 
	}
	
	// ~~~~~~~~~~ Show ~~~~~~~~~~
	public static void Show()
	{
		if (Instance != null) {
			// Opens the main menu directly, with no need for the gesture or key combination.
			Instance.Init_Menu();
		} 
	}

	public static void ShowFPS()
	{
		if (Instance != null) {
			// Turns on only the frame-rate section. Init_Menu runs first so that the screen scale
			// and title bar are set before Init_Helpers resizes the window.
			Instance.m_FPS = true;
			Instance.m_Memory = Instance.m_Position = Instance.m_Timer = Instance.m_Custom = Instance.m_TimeControls = Instance.m_Screenshot = Instance.m_GameTime = false;
			Instance.Init_Menu();
			Instance.Init_Helpers();
		} 
	}

	// ~~~~~~~~~~ Custom Exception ~~~~~~~~~~
	public static void ExceptionPopup(bool lShow, bool lHalt = false)
	{
		if (Instance != null) {
			// With lShow set, the next error, assert or exception opens a popup window. With lHalt
			// also set, UnityLogCallback then throws a new exception.
			Instance.m_ExceptionPopup = lShow; 
			Instance.m_ExceptionHalt = lHalt;
		}
	}

	// ~~~~~~~~~~ Internal Functions ~~~~~~~~~~
	private static MoonBug Instance {
		get {
			// Only while playing does this search the scene. A static call that comes before this
			// component's Awake initialises it here, and Awake then skips InitMoonBug because
			// m_Instance is already set, so the log callback is not added twice.
			if( Application.isPlaying && m_Instance == null ) {
				var go = GameObject.FindObjectOfType<MoonBug>();
				if (go != null) {
					go.InitMoonBug();
				}
			}
			return m_Instance;
		}
	}

	private void Awake()
	{
		m_UpdateScreen = null;
		m_DrawScreen = null;
		// A second copy in the scene leaves m_Instance pointing at the first one, so only the
		// first copy receives logs.
		if (m_Instance == null) {
			InitMoonBug();
		}
		m_BackgroundColor = m_WhiteColor * 0.75f;
	}

	/// <summary>
	/// Off skips the log list and the callback, so m_ConsoleLog stays null for an instance that
	/// starts Off until a log view is opened.
	/// </summary>
	private void InitMoonBug()
	{
		m_Instance = this;
		if (m_State != eBehaviors.Off) {
			m_ApplicationList = new List<string>[3];
			m_ConsoleLog = new List<ConsoleLog>();
			// Unity's log stream now flows into UnityLogCallback, including messages other code
			// sends through Debug.
			Application.logMessageReceived += UnityLogCallback;
		}
	}

	private void Start()
	{
		// When the inspector state is Passive, this passes Passive back and changes nothing, so
		// the component stays Passive until State is called from code.
		_State( m_State );
		if (m_State != eBehaviors.Off) {
			if (m_State == eBehaviors.On) {
				Init_Inital();
			}
		}
		// Measured once at start, so the gesture edge band does not follow later resolution
		// changes.
		m_TouchThreshold = (Mathf.Min(Screen.height, Screen.width) * 0.1f);
	}

	private void Update()
	{
		// Whatever hook the current screen installed runs once per frame.
		if (m_UpdateScreen != null) {
			m_UpdateScreen();
		}
		if (m_Profiler) {
			// Records one delta time per frame while recording is on, whether or not the profiler
			// screen is open.
			ProfilerRecord();
		}
	}

	private void LateUpdate()
	{
		if (m_Profiler) {
			// Stamps the end of the frame's update work. OnGUI measures from this point.
			m_ProfilerRenderTime = Time.realtimeSinceStartup;
		}
	}

	private void OnGUI()
	{
		if (m_Profiler) {
			// Each OnGUI call of the frame overwrites the same slot, so it ends up holding the
			// time from LateUpdate to the frame's last GUI event. The slot is the one
			// ProfilerRecord fills next.
			m_ProfilerRenderFrames[m_ProfilerIndex] = Time.realtimeSinceStartup - m_ProfilerRenderTime;
		}
		if (m_DrawScreen != null) {
			// The scale is set before any window is drawn, so window rects and layout are in the
			// virtual size from ScreenMatrix.
			GUI.matrix = m_Matrix;
			if (m_Skin != null) {
				GUI.skin = m_Skin; 
			}
			if (m_Minimum == false) {
				// The full window and the collapsed bar use different window IDs. Only one of them
				// is drawn, depending on m_Minimum.
				m_WindowRect = GUI.Window(512, m_WindowRect, m_DrawScreen, ""); //I nearly forgot to put the Window ID in - just being paranoid
			} else {
				m_OLDWindowRect = GUI.Window(257, m_OLDWindowRect, TopBarMinimum, ""); //I nearly forgot to put the Window ID in - just being paranoid
			}
		}
	}

	// ~~~~~~~~~~ Draw ~~~~~~~~~~ 
	private void Init_Inital()
	{
		// Hides the window and waits for the open gesture.
		m_UpdateScreen = Update_Inital;
		m_DrawScreen = null;
	}
	
	private void Update_Inital()
	{
		switch( Application.platform )
		{
		case RuntimePlatform.Android:
		case RuntimePlatform.IPhonePlayer:
		case RuntimePlatform.WSAPlayerARM:
			// Exactly three touches must each sit in a different edge band. The bits are 1 for
			// left, 2 for right, 4 for bottom and 8 for top, with touch y measured from the
			// bottom. A touch whose edge bit is already taken tries the next edge, and a touch
			// that fits no free edge cancels the gesture.
			if (Input.touchCount == 3)
			{
				m_tPos = 0;
				m_tTouchActive = true;
				for(m_tCount=0; m_tCount<3; m_tCount++)
				{
					var tTouch = Input.GetTouch(m_tCount);
					if(tTouch.position.x < m_TouchThreshold && ((m_tPos & 0x0001) == 0))
					{
						m_tPos |= 0x0001;
					}
					else if((tTouch.position.x > (Screen.width - m_TouchThreshold)) && ((m_tPos & 0x0002) == 0))
					{
						m_tPos |= 0x0002;
					}
					else if(tTouch.position.y < m_TouchThreshold && ((m_tPos & 0x0004) == 0))
					{
						m_tPos |= 0x0004;
					}
					else if(tTouch.position.y > (Screen.height - m_TouchThreshold) && ((m_tPos & 0x0008) == 0))
					{
						m_tPos |= 0x0008;
					}
					else 					
					{
						m_tTouchActive = false;
					}
				}
				if (m_tTouchActive) {
					Init_Menu();
				}
			}
			break;
		default:
			// On platforms without touch, hold Right Alt and press 0 to open the menu.
			if (Input.GetKey(KeyCode.RightAlt) && Input.GetKeyDown("0")) {
				Init_Menu();
			}
			break;
		}
	}

	private void Init_Menu()
	{
		// The matrix is recomputed every time the menu opens, so changes to the UI scale buttons
		// and to the screen size apply here.
		ScreenMatrix();
		m_UpdateScreen = null;
		m_DrawScreen = Draw_Menu;
		m_CalculateSize = true;
		// An x of 0 means the window has never been placed. It is then centred horizontally with
		// zero height, and CalculateWindowSize later centres it vertically. On a 700-wide virtual
		// screen, x is 150.
		if (m_WindowRect.x == 0) {
			m_WindowRect = new Rect( (m_ScreenWidth - 400) / 2, m_ScreenHeight / 2, 400f, 0f);
		} else {
			m_WindowRect.width = 400f;
		}
		m_ButtonWidth = (int)m_WindowRect.width;
		m_ButtonHalf = (int)m_WindowRect.width / 2;
		DoTitleBar();
	}
	
	private void Draw_Menu(int lWindowID)
	{
		// Closing the menu returns to the hidden gesture-waiting state.
		if (TopBar(Init_Inital)) {
			return;
		}

		m_ToolbarIndex = GUILayout.Toolbar(m_ToolbarIndex, m_MenuToolbarLabels, GUILayout.Height(32f));
		// The tabs differ in content height, so changing tab asks for a new height fit.
		if (GUI.changed) {
			m_CalculateSize = true;
		}

		GUILayout.Box("", "Line", GUILayout.Height(2f));
		
		GUI.backgroundColor = m_BackgroundColor;
		var lCode = m_ToolbarIndex;
		switch(lCode) 
		{
			
		case 0: // Main
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Console", GUILayout.Width(m_ButtonHalf), GUILayout.Height(40f))) {
				Init_Log();
			}
			if (GUILayout.Button("Application", GUILayout.Width(m_ButtonHalf), GUILayout.Height(40f))) {
				Init_Application();
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Hierarchy", GUILayout.Width(m_ButtonHalf), GUILayout.Height(40f))) {
				Init_Hierarchy();
			}
			if (GUILayout.Button("System", GUILayout.Width(m_ButtonHalf), GUILayout.Height(40f))) {
				Init_System();
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Objects", GUILayout.Width(m_ButtonHalf), GUILayout.Height(40f))) {
				Init_Objects();
			}
			GUILayout.EndHorizontal();
		
			GUILayout.Box("", "Line");
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Profiler", GUILayout.Width(m_ButtonHalf), GUILayout.Height(40f))) {
				Init_Profiler();
			}
			// Turning recording on allocates the buffers before the next Update writes to them.
			var TMP3 = GUILayout.Toggle(m_Profiler, "Record", GUILayout.Width(m_ButtonHalf));
			if (m_Profiler != TMP3) {
				m_Profiler = TMP3;
				if (m_Profiler) {
					Profiler_Init();
				}
			}
			GUILayout.EndHorizontal();
			
			GUILayout.Box("", "Line");
			GUILayout.BeginHorizontal();
			GUILayout.Space(4f);
			GUILayout.Label("UI Scale", GUILayout.Width(90f));
			// Each button sets the virtual width and reopens the menu so ScreenMatrix applies it.
			// On a 1800-wide screen, 900 gives a scale of 2 and 500 gives a scale of 3.6.
			if (GUILayout.Button("-2", GUILayout.Height(32f))) {
				m_ScreenScaleWidth = 900;
				Init_Menu();
			}
			if (GUILayout.Button("-1", GUILayout.Height(32f))) {
				m_ScreenScaleWidth = 800;
				Init_Menu();
			}
			if (GUILayout.Button("0", GUILayout.Height(32f))) {
				m_ScreenScaleWidth = 700;
				Init_Menu();
			}
			if (GUILayout.Button("+1", GUILayout.Height(32f))) {
				m_ScreenScaleWidth = 600;
				Init_Menu();
			}
			if (GUILayout.Button("+2", GUILayout.Height(32f))) {
				m_ScreenScaleWidth = 500;
				Init_Menu();
			}
			GUILayout.EndHorizontal();

			GUILayout.Box("", "Line", GUILayout.Height(2f));
			GUILayout.BeginHorizontal();
			GUILayout.Space(4f);
			GUILayout.Label(string.Format("FPS {0}", Application.targetFrameRate.ToString()), GUILayout.Width(90f));
			// The slider sets Application.targetFrameRate directly, floored to a whole number
			// between 10 and 60.
			Application.targetFrameRate = Mathf.FloorToInt(GUILayout.HorizontalSlider((float)Application.targetFrameRate, 10f, 60f));
			GUILayout.EndHorizontal();
			break;
		case 1: // Helpers
			// With no helper section selected, the Helpers button is disabled, because the overlay
			// would hold only its title bar.
			if (m_FPS == false &&  m_Memory == false && m_Position == false && m_Timer == false && m_Custom == false && m_TimeControls == false && m_Screenshot == false && m_GameTime == false) {
				GUI.enabled = false;
			}
			if (GUILayout.Button("Helpers", GUILayout.Width(m_ButtonWidth), GUILayout.Height(32f))) {
				Init_Helpers();
			}
			GUI.enabled = true;
			GUILayout.BeginHorizontal();
			GUILayout.Space(32f);
			GUILayout.BeginVertical();
			m_FPS = GUILayout.Toggle(m_FPS, "Frame Rate", GUILayout.Width(m_ButtonWidth));
			m_TimeControls = GUILayout.Toggle(m_TimeControls, "Time Controls", GUILayout.Width(m_ButtonWidth));
			m_GameTime = GUILayout.Toggle(m_GameTime, "Game Time", GUILayout.Width(m_ButtonWidth));
			m_Memory = GUILayout.Toggle(m_Memory, "Memory", GUILayout.Width(m_ButtonWidth));
			m_Position = GUILayout.Toggle(m_Position, "Mouse Position", GUILayout.Width(m_ButtonWidth));
			m_Timer = GUILayout.Toggle(m_Timer, "Code Timers", GUILayout.Width(m_ButtonWidth));
			m_Custom = GUILayout.Toggle(m_Custom, "Custom Text", GUILayout.Width(m_ButtonWidth));
			m_Screenshot = GUILayout.Toggle(m_Screenshot, "Screenshot", GUILayout.Width(m_ButtonWidth));
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
			break;
		case 2: // Quality
			// One row per quality level. The level is set only when the selection differs from the
			// current one.
			var lQuality = GUILayout.SelectionGrid(QualitySettings.GetQualityLevel(), QualitySettings.names, 1, GUILayout.Height(32f * QualitySettings.names.Length));
			if (QualitySettings.GetQualityLevel() != lQuality) {
				QualitySettings.SetQualityLevel(lQuality);
			}
			break;
		case 3: // User
			// Buttons are 85% of the window width, which leaves room for the scroll bar.
			UserMenu(m_ButtonWidth * 0.85f);
			break;
		}
		
		GUI.backgroundColor = Color.white;
		CalculateWindowSize();
		GUI.DragWindow();
	}

	private void UserMenu(float lButtonWidth)
	{
	    m_SubToolbarIndex = GUILayout.Toolbar(m_SubToolbarIndex, m_UserToolbarLabels);
		GUILayout.Space(2);
		// The User tab fixes the height and scrolls its content. CalculateWindowSize still runs
		// afterwards and may refit the height on the next repaint.
		m_WindowRect.height = 332f;
		m_ScrollPos = GUILayout.BeginScrollView(m_ScrollPos);
		UserMenuTabs(lButtonWidth);
		GUILayout.EndScrollView();
	}

	private void UserMenuTabs(float lButtonWidth)
	{
		switch(m_SubToolbarIndex) 
		{
		case 0: // Custom Functions
			if (m_CustomFunctions != null && m_CustomFunctions.Count > 0) {
				foreach(var iFunction in m_CustomFunctions) {
					// Callbacks run during GUI event handling, inside OnGUI.
					if (GUILayout.Button(iFunction.Value.m_DisplayName, GUILayout.Width(lButtonWidth), GUILayout.Height(32f))) {
						iFunction.Value.m_Callback();
					}
				}
			} else {
				GUILayout.Label("NO CUSTOM FUNCTIONS");
			}
			break;
		case 1: // Custom Toggles
			if (m_CustomToggles != null && m_CustomToggles.Count > 0) {
				foreach(var iToggle in m_CustomToggles) {
					// The stored state changes and the callback fires only when the user clicks;
					// redraws alone do not trigger it.
					var lState = GUILayout.Toggle(iToggle.Value.m_State, iToggle.Value.m_DisplayName, GUILayout.Width(lButtonWidth), GUILayout.Height(32f));
					if (iToggle.Value.m_State != lState) {
						iToggle.Value.m_State = lState;
						iToggle.Value.m_Callback(iToggle.Value.m_State);
					}
				}
			}  else {
				GUILayout.Label("NO CUSTOM TOGGLES");
			}
			break;
		case 2: // Custom Variables
			if (m_CustomVariables != null && m_CustomVariables.Count > 0) {
				float lValue = 0;
				foreach(var iVariable in m_CustomVariables) {
					GUILayout.BeginHorizontal();
					GUILayout.Label(iVariable.Value.m_DisplayName, GUILayout.Width(150f));
					GUILayout.Label(iVariable.Value.m_Value.ToString(), GUILayout.Width(50f));
					GUILayout.EndHorizontal();
					GUILayout.BeginHorizontal();
					GUILayout.Label(iVariable.Value.m_Min.ToString(), GUILayout.Width(50f));
					// Moving the slider writes the new value back and calls the callback with it
					// on every change. Dragging can therefore fire many calls.
					lValue = GUILayout.HorizontalSlider(iVariable.Value.m_Value, iVariable.Value.m_Min, iVariable.Value.m_Max);
					if (iVariable.Value.m_Value != lValue) {
						iVariable.Value.m_Value = lValue;
						iVariable.Value.m_Callback(lValue);
					}
					GUILayout.Label(iVariable.Value.m_Max.ToString(), GUILayout.Width(50f));
					GUILayout.EndHorizontal();
				}
			} else {
				GUILayout.Label("NO CUSTOM VARIABLES");
			}
			break;
		}
	}

	private void Init_Log()
	{
		// The console opens expanded, filling the whole scaled screen.
		m_Compact = false;
		m_UpdateScreen = null;
		m_DrawScreen = Draw_Log;
		ResizeLogWindow( new Rect(0,0, m_ScreenWidth, m_ScreenHeight ));
	}
	
	private void ResizeLogWindow(Rect lWindow)
	{
		// An instance that started Off has no log list; its log views show an empty one.
		if (m_ConsoleLog == null) {
			// An instance that started Off has no log list, so its log views get an empty one
			// here.
			m_ConsoleLog = new List<ConsoleLog>();
		}
		m_WindowRect = lWindow;
		DoTitleBar();
		var lCode = m_ToolbarIndex;
		switch(lCode) 
		{
		case 0:
			// The scroll area starts below the title, toolbar and button row: 32 + 40 + 32 + 6 =
			// 110 units on the Console tab, and 78 on the Filter and Search tabs, which have no
			// button row.
			ResizeLogWindow( 32f + 40f + 32f + 6f);
			break;
		case 1:
		case 2:
			ResizeLogWindow( 32f + 40f + 6f);
			break;
		}
	}

	private void ResizeLogWindow(float lOffset)
	{
		m_ScrollPos = Vector2.zero;
		// The scroll rects are rebuilt and the scroll is reset to the top on every resize or tab
		// change.
		m_ScrollPosRect = new Rect(0f, lOffset, m_WindowRect.width, m_WindowRect.height - lOffset);
		m_ScrollViewRect = new Rect(0f, 0f, m_ScrollPosRect.width - 34f, m_ScrollPosRect.height * 2f);
		m_CalculateSize = true;
	}

	/// <summary>
	/// Draws the console body with window ID 0, which skips the title bar and the compact button,
	/// so it can be drawn outside a GUI.Window. Call Draw_LogInit first to size it.
	/// </summary>
	public static void Draw_Log()
	{
		if (m_Instance != null) {
			m_Instance.Draw_Log( 0 );
		}
	}
	public static void Draw_LogInit(Rect lWindow)
	{
		if (m_Instance != null) {
			m_Instance.ResizeLogWindow( lWindow );
		}
	}

	private void Draw_Log(int windowID)
	{
		// Only a real window (ID above 0) gets the title bar and the expand/compact switch.
		if (windowID > 0) {
			if (TopBar(Init_Menu)) {
				return;
			}
			if (m_Compact == true) {
				if (GUI.Button(m_OptionRect, "<")) {
					m_Compact = false;
					ResizeLogWindow( new Rect(0,0, m_ScreenWidth, m_ScreenHeight ));
				}
			} else {
				if (GUI.Button(m_OptionRect, ">")) {
					m_Compact = true;
					ResizeLogWindow( new Rect(0,0, m_ScreenWidth * 0.8f, m_ScreenHeight * 0.5f ));
				}
			}
		}
		
		m_ToolbarIndex = GUILayout.Toolbar(m_ToolbarIndex, m_LogToolbarLabels, GUILayout.Height(30f));
		// Changing tab recomputes the scroll offset, because only the Console tab has the button
		// row.
		if (GUI.changed) {
			var lCode = m_ToolbarIndex;
			switch(lCode) 
			{
			case 0:
				ResizeLogWindow( 32f + 40f + 32f + 6f);
				break;
			case 1:
			case 2:
				ResizeLogWindow( 32f + 40f + 6f);
				break;
			}
		}

		var lBits = m_ToolbarIndex;
		switch(lBits) 
		{
		case 0:
			GUILayout.BeginHorizontal();
			// While paused, UnityLogCallback drops incoming logs instead of queuing them.
			if (m_PauseLog == false) {
				if (GUILayout.Button("Pause", GUILayout.Height(30f))) {
					m_PauseLog = true;
				}
			} else {
				if (GUILayout.Button("UnPause", GUILayout.Height(30f))) {
					m_PauseLog = false;
				}
			}
			// Clearing also resets the ring state, so the list grows again from empty.
			if (GUILayout.Button("Clear", GUILayout.Height(30f))) {
				m_ConsoleLog.Clear();
				m_LoopLogIndex = 0;
				m_ListFull = false;
			}
			if (GUILayout.Button("Marker", GUILayout.Height(30f))) {
				// The marker goes through AddConsoleLog like a real log, on page 1, so it also
				// takes part in the ring and the filters.
				var log = new ConsoleLog( string.Format(">>>   MARKER {0}   <<<", m_Marker), "", LogType.Marker, 1);
				AddConsoleLog(log);
				m_Marker++;
			}
			if (GUILayout.Button("E-Mail", GUILayout.Height(30f))) {
				SendEmail();
			}
			if (GUILayout.Button("E-Mail Filter", GUILayout.Height(30f))) {
				SendEmailFilter();
			}
		
			GUILayout.EndHorizontal();
				
			m_ScrollPos = GUILayout.BeginScrollView(m_ScrollPos);
			GUILayout.BeginVertical();
			//using a short cut to for a simple FIFO list
			var lCount = 0;
			// First pass: from the oldest slot to the end of the list. The second pass below
			// covers slots 0 up to m_LoopLogIndex, the newest. Before the list is full, the index
			// is 0 and only this pass runs.
			for(int i = m_LoopLogIndex; i<m_ConsoleLog.Count; i++)
			{
				// A log shows only when its type bit is in m_FilterType and its page mask shares
				// at least one bit with m_Filter. For example, a Warning (bit 4) on page 6 passes
				// with -1 and -1, but fails when m_Filter is 1.
				if (((m_FilterType & (1 << (int)m_ConsoleLog[i].m_Type)) != 0) && ((m_Filter & m_ConsoleLog[i].m_Page) != 0))
				{
					m_ConsoleLog[i].Display( m_LogPassage );
					lCount ++;
				}
			}
			if (m_LoopLogIndex > 0)
			{
				for(int i = 0; i<m_LoopLogIndex; i++)
				{
					if (((m_FilterType & (1 << (int)m_ConsoleLog[i].m_Type)) != 0) && ((m_Filter & m_ConsoleLog[i].m_Page) != 0))
					{
						m_ConsoleLog[i].Display( m_LogPassage );
						lCount ++;
					}
				}
			}
			// Records whether any row was drawn this pass, for the view-size fit.
			if (lCount > 0) {
				m_CalculateViewSize = true;
			} else {
				m_CalculateViewSize = false;
			}
			GUI.contentColor = Color.white;
			GUILayout.EndVertical();
			GUILayout.EndScrollView();
			break;
		case 1:  // Filter
			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			GUILayout.Label(string.Format("Logs: {0}/{1} ", m_ConsoleLog.Count, m_MaxLogs), GUILayout.Height(30f));
			// Changing this also changes the prefix used in e-mails and in the exception popup.
			m_LogPassage = (eLogPassage)GUILayout.Toolbar((int)m_LogPassage, System.Enum.GetNames( typeof( eLogPassage ) ), GUILayout.Height(30f));
			GUILayout.EndHorizontal();
			GUILayout.Box("", "Line");
			GUILayout.EndVertical();
				
			m_ScrollPos = GUILayout.BeginScrollView(m_ScrollPos);
			
			GUILayout.BeginVertical();
			GUILayout.Box("", "Line");
			GUILayout.BeginHorizontal();
			GUILayout.Label("Types:");
			if (GUILayout.Button("All")) {
				m_FilterType = -1;
			}
			if (GUILayout.Button("Invert")) {
				// -1 - x is the bitwise complement, so every type bit flips, including Marker,
				// which has no toggle of its own.
				m_FilterType = -1 - m_FilterType;
			}
			if (GUILayout.Button("None")) {
				m_FilterType = 0;
			}	
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(32f);
			GUILayout.BeginVertical();
			//the messy way to do this :-)
			var loops = 0;
			// The toggles cover Error to Exception only, so after "None" markers stay hidden until
			// "All" or "Invert" sets their bit again.
			for (var type = LogType.Error; type <= LogType.Exception; type++)
			{
				loops = (1 << (int)type);
				if (GUILayout.Toggle((m_FilterType & loops) != 0, type.ToString())) {
					m_FilterType = m_FilterType | loops;
				} else {
					m_FilterType = m_FilterType & (-1 - loops);
				}
			}
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
			
			GUILayout.Space(10f);
			GUILayout.Box("", "Line");
			GUILayout.BeginHorizontal();
			GUILayout.Label("Pages:");
			if (GUILayout.Button("All")) {
				m_Filter = -1;
			}
			if (GUILayout.Button("Invert")) {
				m_Filter = -1 - m_Filter;
			}
			if (GUILayout.Button("None")) {
				m_Filter = 0;
			}	
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(32f);
			GUILayout.BeginVertical();
			//the messy way to do this :-)
			loops = 1;
			// Bit 0 is the page for logs with no bracketed tag.
			if (GUILayout.Toggle((m_Filter & loops) != 0, "Default")) {
				m_Filter = m_Filter | loops;
			} else {
				m_Filter = m_Filter & (-1 - loops);
			}
			
			for(int i=0; i<m_PageList.Count; i++) {
				// Named page i uses bit i+1, the same bit UnityLogCallback gives that tag.
				loops = (1 << (i+1));
				if (GUILayout.Toggle((m_Filter & loops) != 0, m_PageList[i])) {
					m_Filter = m_Filter | loops;
				} else {
					m_Filter = m_Filter & (-1 - loops);
				}
			}
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
			GUILayout.EndScrollView();
			break;
		case 2:
			break;
		}
		// Only the compact window can be dragged; the full-screen console stays in place.
		if (m_Compact == true) { 
			GUI.DragWindow();
		}
	}
	
	private void SendEmail()
	{
		// The header gives the application version, device, OS and seconds since the level loaded.
		// Then every stored log follows, oldest first, regardless of filters.
		var body = string.Format("Version = {0}\nDevice Name = {1}\nOS = {2}\nRun Time = {3}", Application.version, SystemInfo.deviceName, SystemInfo.operatingSystem, Time.timeSinceLevelLoad.ToString("f2"));
		for(int i = m_LoopLogIndex; i<m_ConsoleLog.Count; i++)
		{
			body = EmailLog(body, m_ConsoleLog[i]);
		}
		if (m_LoopLogIndex > 0)
		{
			for(int i = 0; i<m_LoopLogIndex; i++)
			{
				body = EmailLog(body, m_ConsoleLog[i]);
			}
		}
		// In the editor the report is copied to the clipboard instead of opening a mail client.
		if (Application.isEditor) {
			GUIUtility.systemCopyBuffer = body;
		} else {
			// EscapeURL encodes spaces as '+', which mailto bodies would show literally, so each
			// '+' is replaced with %20.
			Application.OpenURL(string.Format("mailto:{0}?subject={1}&body={2}", m_DefaultEmailAddress, WWW.EscapeURL(m_DefaultSubject).Replace("+", "%20"), WWW.EscapeURL(body).Replace("+", "%20")));
		}
	}
	
	private void SendEmailFilter()
	{
		// Same report as SendEmail, but only with logs that pass the current type and page
		// filters.
		var body = string.Format("Version = {0}\nDevice Name = {1}\nOS = {2}\nRun Time = {3}", Application.version, SystemInfo.deviceName, SystemInfo.operatingSystem, Time.timeSinceLevelLoad.ToString("f2"));
		for(int i = m_LoopLogIndex; i<m_ConsoleLog.Count; i++)
		{
			if (((m_FilterType & (1 << (int)m_ConsoleLog[i].m_Type)) != 0) && ((m_Filter & m_ConsoleLog[i].m_Page) != 0))
			{
				body = EmailLog(body, m_ConsoleLog[i]);
			}
		}
		if (m_LoopLogIndex > 0)
		{
			for(int i = 0; i<m_LoopLogIndex; i++)
			{
				if (((m_FilterType & (1 << (int)m_ConsoleLog[i].m_Type)) != 0) && ((m_Filter & m_ConsoleLog[i].m_Page) != 0))
				{
					body = EmailLog(body, m_ConsoleLog[i]);
				}
			}
		}
		if (Application.isEditor) {
			GUIUtility.systemCopyBuffer = body;
		} else {
			Application.OpenURL(string.Format("mailto:{0}?subject={1}&body={2}",m_DefaultEmailAddress, WWW.EscapeURL(m_DefaultSubject).Replace("+", "%20"), WWW.EscapeURL(body).Replace("+", "%20")));
		}
	}
	
	private string EmailLog(string lData, ConsoleLog lConsoleLog)
	{
		// The prefix follows the console's Time, Frame or None setting, so the e-mail matches what
		// is on screen.
		switch (m_LogPassage)
		{
		case eLogPassage.None:
			lData = string.Format(EMAIL_FORMAT_LOG, lData, "", lConsoleLog.m_Type.ToString(), lConsoleLog.m_Text);
			break;
		case eLogPassage.Time:
			lData = string.Format(EMAIL_FORMAT_LOG, lData, lConsoleLog.m_Time.ToString("f2"), lConsoleLog.m_Type.ToString(), lConsoleLog.m_Text);
			break;
		case eLogPassage.Frame:
			lData = string.Format(EMAIL_FORMAT_LOG, lData, lConsoleLog.m_Frame.ToString(), lConsoleLog.m_Type.ToString(), lConsoleLog.m_Text);
			break;
		}
		
		// A log whose stack is empty or null gets no STACK line.
		if (string.IsNullOrEmpty(lConsoleLog.m_Stack) == false) {
			lData = string.Format("{0}\nSTACK - {1}", lData, lConsoleLog.m_Stack);
		}
		return(lData);
	}
	
	private void UnityLogCallback(string condition, string stackTrace, UnityEngine.LogType type)
	{
		// Logs are dropped while the state is Off or the console is paused.
		if ((m_State != eBehaviors.Off) && (m_PauseLog == false)) {
			m_tPageBits = 0;
			// Each "[name]" in the text marks the log with that page. For example, "[AI][Net] hi"
			// gives AI bit 2 and Net bit 4 if they are first seen in that order, so the mask is 6.
			m_tPos = condition.IndexOf('[');
			m_tLenght = 0;
			m_tPageName = "";
			while(m_tPos > -1)
			{
				m_tPos = (m_tPos + 1);
				// An '[' with no closing ']' after it ends the scan. The rest of the text is not
				// searched for tags.
				m_tLenght = (condition.IndexOf(']', m_tPos) - m_tPos);
				if (m_tLenght < 0) {
					break;
				}
				m_tPageName = condition.Substring(m_tPos, m_tLenght);
				for(m_tCount=0; m_tCount<m_PageList.Count; m_tCount++)
				{
					if (m_PageList[m_tCount] == m_tPageName) {
						m_tPageBits |= (1 << (m_tCount+1));
						break;
					}
				}
				// A tag not found in the list is added while there is room. Once 31 names are
				// held, further new tags add no bit.
				if (m_tCount == m_PageList.Count && m_PageList.Count < 31) {
					m_PageList.Add(m_tPageName);
					m_tPageBits |= (1 << (m_tCount+1));
				}
				m_tPos = condition.IndexOf('[', m_tPos + m_tLenght);
			}
			// When no tag was recognised, the log goes on page 1, the default page.
			if (m_tPageBits == 0) {
				m_tPageBits = 1;
			}
			// The cast relies on the shared order of the first five LogType members.
			var lConsoleLog = new ConsoleLog(condition, stackTrace, (LogType)type, m_tPageBits);
			AddConsoleLog(lConsoleLog);
			// Errors, asserts and exceptions open the popup only when the popup is enabled, and
			// only when no other window is showing.
			if (m_ExceptionPopup) {
				switch (type)
				{
				case UnityEngine.LogType.Error:
				case UnityEngine.LogType.Assert:
					ExceptionPopup(lConsoleLog);
					if (m_ExceptionHalt) {
						throw new System.Exception();
					}
					break;
				case UnityEngine.LogType.Exception:
					ExceptionPopup(lConsoleLog);
					if (m_ExceptionHalt) {
						throw new System.Exception();
					}
					break;
				}
			}
		}
	}

	private void AddConsoleLog(ConsoleLog lConsoleLog)
	{
		// Once full, the new entry replaces the oldest slot and the index moves on, wrapping back
		// to 0 when it reaches m_MaxLogs.
		if (m_ListFull) {
			m_ConsoleLog[m_LoopLogIndex] = lConsoleLog;
			m_LoopLogIndex ++;
			if (m_LoopLogIndex >= m_MaxLogs) {
				ListIsFull();
			}
		} else {
			m_ConsoleLog.Add(lConsoleLog);
			// Only a built player marks the list full; in the editor it keeps growing.
			if (Application.isEditor == false && m_ConsoleLog.Count >= m_MaxLogs) {
				ListIsFull();
			}
		}
	}

	private void ListIsFull()
	{
		// Starting at index 0 means the first overwrite replaces the oldest entry, which is the
		// first one added.
		m_ListFull = true;
		m_LoopLogIndex = 0;
	}

	private void Draw_ExceptionPopup(int windowID)
	{
		// Closing the popup runs ExceptionPopupExit, which removes the window.
		if (TopBar(ExceptionPopupExit)) {
			return;
		}
		
		m_ScrollPos = GUILayout.BeginScrollView(m_ScrollPos);
		
		GUI.contentColor = m_ErrorLOGColor;
		// Draws a red header with the time or frame and the log type, followed by the message and
		// its stack.
		switch (m_LogPassage)
		{
		case eLogPassage.None:
			GUILayout.Label(string.Format(UNITY_LOG_DISPLAY_FORMAT, "", m_ExceptionLog.m_Type.ToString()));
			break;
		case eLogPassage.Time:
			GUILayout.Label(string.Format(UNITY_LOG_DISPLAY_FORMAT, m_ExceptionLog.m_Time.ToString("f2"), m_ExceptionLog.m_Type.ToString()));
			break;
		case eLogPassage.Frame:
			GUILayout.Label(string.Format(UNITY_LOG_DISPLAY_FORMAT, m_ExceptionLog.m_Frame.ToString(), m_ExceptionLog.m_Type.ToString()));
			break;
		}
		GUI.contentColor = m_WhiteColor;
		GUILayout.Label(m_ExceptionLog.m_Text);
		GUILayout.Box("", "Line");
		GUILayout.Label(m_ExceptionLog.m_Stack);

		GUILayout.EndScrollView();
		
		GUI.DragWindow();
	}
	
	private void ExceptionPopupExit()
	{
		// The update hook is left as it was, so if the popup appeared while the menu was hidden,
		// the open gesture still works afterwards.
		m_DrawScreen = null;
		m_ExceptionLog = null;
	}

	private void ExceptionPopup(ConsoleLog lConsoleLog)
	{
		// The popup opens only when no other window is drawn, so it never replaces an open screen.
		// Later errors do not change a popup that is already showing.
		if (m_DrawScreen == null) {
			ScreenMatrix();
			m_ScrollPos = Vector2.zero;
			// A full-width strip 150 units high at the top of the scaled screen.
			m_WindowRect = new Rect(0f, 0f, m_ScreenWidth, 150f);
			DoTitleBar();
			
			m_ExceptionLog = lConsoleLog;
			m_DrawScreen = Draw_ExceptionPopup;
		}
	}

	private void Init_System()
	{
		m_UpdateScreen = null;
		m_DrawScreen = Draw_System;
		m_ScrollPos = Vector2.zero;
		// The window always opens at the top-left, at 90% by 50% of the scaled screen.
		m_WindowRect = new Rect(0f, 0f, m_ScreenWidth * 0.9f, m_ScreenHeight * 0.5f);
		DoTitleBar();
	}

	private void Draw_System(int windowID)
	{
		if (TopBar(Init_Menu)) {
			return;
		}
		
		// The tab labels are Unity, OS and Device. The tabs show Application data, SystemInfo
		// device data, and screen and graphics data.
		m_ToolbarIndex = GUILayout.Toolbar(m_ToolbarIndex, m_SystemToolbarLabels);
		if (GUI.changed) {
			m_CalculateSize = true;
		}

		m_ScrollPos = GUILayout.BeginScrollView(m_ScrollPos);

		GUILayout.BeginHorizontal();
		GUILayout.Space(10f);
		GUILayout.BeginVertical();
		var lCode = m_ToolbarIndex;
		switch(lCode) 
		{
		case 0: // Unity
			GUILayout.Label(string.Format("Data Path : {0}", Application.dataPath));
			GUILayout.Label(string.Format("Persistent Data Path : {0}", Application.persistentDataPath));
			GUILayout.Label(string.Format("Unity Version : {0}", Application.unityVersion));
			GUILayout.Label(string.Format("Platform Name : {0}", Application.platform.ToString()));
			GUILayout.Label(string.Format("Streamed Bytes : {0}", Application.streamedBytes));
			GUILayout.Label(string.Format("System Language : {0}", Application.systemLanguage));
			GUILayout.Label(string.Format("Genuine : {0}", Application.genuine));
			GUILayout.Label(string.Format("Level Count : {0}", SceneManager.sceneCount));
			GUILayout.Label(string.Format("Run In Background : {0}", Application.runInBackground));
			break;
		case 1: // Device
			GUILayout.Label(string.Format("Device Model : {0}", SystemInfo.deviceModel));
			GUILayout.Label(string.Format("Device Name : {0}", SystemInfo.deviceName));
			GUILayout.Label(string.Format("Device Type : {0}", SystemInfo.deviceType));
            GUILayout.Label(string.Format("Device Unique Identifier : {0}", SystemInfo.deviceUniqueIdentifier));
			GUILayout.Label(string.Format("Vibration : {0}", SystemInfo.supportsVibration));
			GUILayout.Label(string.Format("Gyroscope : {0}", SystemInfo.supportsGyroscope));
			GUILayout.Label(string.Format("Accelerometer : {0}", SystemInfo.supportsAccelerometer));
			GUILayout.Label(string.Format("OS : {0}", SystemInfo.operatingSystem));
			GUILayout.Label(string.Format("System Memory Size : {0}", SystemInfo.systemMemorySize));
			GUILayout.Label(string.Format("Processor Type : {0}", SystemInfo.processorType));
			GUILayout.Label(string.Format("Processor Count : {0}", SystemInfo.processorCount));
			GUILayout.Label(string.Format("Device Orientation : {0}", Input.deviceOrientation.ToString()));
			// Each connected joystick name gets one line.
			var jm = Input.GetJoystickNames();
			if (jm != null) {
				if (jm.Length > 0) {
					for(int i=0; i<jm.Length; i++) {
						GUILayout.Label(string.Format("Joystick {0} : {1}", i.ToString(), jm[i]));
					}
				}
			}
			break;
		case 2: // Screen / GPU
			GUILayout.Label(string.Format("Resolution : {0} x {1} @ {2}", Screen.currentResolution.width, Screen.currentResolution.height, Screen.currentResolution.refreshRate));
			GUILayout.Label(string.Format("Display : {0} x {1}", Screen.width, Screen.height));
			GUILayout.Label(string.Format("Graphics Device ID : {0}", SystemInfo.graphicsDeviceID));
			GUILayout.Label(string.Format("Graphics Device Name: {0}", SystemInfo.graphicsDeviceName));
			GUILayout.Label(string.Format("Graphics Device Vendor: {0}", SystemInfo.graphicsDeviceVendor));
			GUILayout.Label(string.Format("Graphics Device Version: {0}", SystemInfo.graphicsDeviceVersion));
			GUILayout.Label(string.Format("DPI {0}", Screen.dpi.ToString()));
			GUILayout.Label(string.Format("Orientation {0}", Screen.orientation.ToString()));
			GUILayout.Label(string.Format("Graphics Memory Size : {0}", SystemInfo.graphicsMemorySize));
			GUILayout.Label(string.Format("Shader Level : {0}", SystemInfo.graphicsShaderLevel));
			GUILayout.Label(string.Format("Max Texture Size : {0}", SystemInfo.maxTextureSize));
			GUILayout.Label(string.Format("Shadows : {0}", SystemInfo.supportsShadows));
			GUILayout.Label(string.Format("Image Effects : {0}", SystemInfo.supportsImageEffects));
			GUILayout.Label(string.Format("Sparse Textures : {0}", SystemInfo.supportsSparseTextures));
			GUILayout.Label(string.Format("Render To Cubemap : {0}", SystemInfo.supportsRenderToCubemap));
			GUILayout.Label(string.Format("Speaker Mode : {0}", AudioSettings.speakerMode));
			break;
		}
		GUILayout.EndVertical();	
		GUILayout.EndHorizontal();
		
		GUILayout.EndScrollView();
		
		GUI.DragWindow();
	}
	
	private void Init_Application()
	{
		m_UpdateScreen = null;
		m_DrawScreen = Draw_Application;
		m_ScrollPos = Vector2.zero;
		// Only the size changes; the window keeps the position of the previous screen.
		m_WindowRect.width = m_ScreenWidth * 0.5f;
		m_WindowRect.height = m_ScreenHeight * 0.5f;
		DoTitleBar();
	}
	
	private void Draw_Application(int windowID)
	{
		if (TopBar(Init_Menu)) {
			return;
		}
		
		m_ToolbarIndex = GUILayout.Toolbar(m_ToolbarIndex, m_ApplicationToolbarLabels);
		if (GUI.changed) {
			m_CalculateSize = true;
		}

		m_ScrollPos = GUILayout.BeginScrollView(m_ScrollPos);
		// A page with no data yet shows a placeholder instead of an empty list.
		if (m_ApplicationList[m_ToolbarIndex] != null) {
			for(int i=0; i<m_ApplicationList[m_ToolbarIndex].Count; i++)
			{
				GUILayout.Label(m_ApplicationList[m_ToolbarIndex][i]);
			}
		} else {
			GUILayout.Label("NO DATA!");
		}
		GUILayout.EndScrollView();
		
		GUI.DragWindow();
	}
	
	private void _ApplicationData(int lPage, string lDate)
	{
		// Negative page numbers are not checked here.
		if (lPage < m_ApplicationList.Length) {
			if (m_ApplicationList[lPage] == null) {
				m_ApplicationList[lPage] = new List<string>();
			}
			m_ApplicationList[lPage].Add(lDate);
		}
	}

	private void Init_Hierarchy()
	{
		m_UpdateScreen = null;
		m_DrawScreen = Draw_Hierarchy;
		m_WindowRect.width = m_ScreenWidth * 0.75f;
		m_WindowRect.height = m_ScreenHeight * 0.75f;
		DoTitleBar();
		// Slot 0 is created for the root selection. Deeper slots are added as the user drills
		// down.
		m_HierarchySelection = new List<Transform>(8);
		m_HierarchySelection.Add(null);
		HierarchyRefresh();
	}

	private void Draw_Hierarchy(int windowID)
	{
		if (TopBar(Init_Menu)) {
			return;
		}

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Refresh", GUILayout.Height(40f))) {
			HierarchyRefresh();
		}
		m_HierarchyTransformLocal = GUILayout.Toggle(m_HierarchyTransformLocal, "Local Transform", GUILayout.Height(32f));
		GUILayout.EndHorizontal();
		// The selected transform's details are drawn above the tree. Nothing shows until a row is
		// selected.
		HierarchyDisplayTransform(m_SelectedTransfrom);
		
		GUILayout.Box("", "Line", GUILayout.Height(2f));
		
		m_ScrollPos = GUILayout.BeginScrollView(m_ScrollPos);
		
		// Root objects that are inactive are tinted red. A checked root expands its children.
		for(m_tCount=0; m_tCount<m_RootTransformList.Count; m_tCount++)
		{
			if (m_RootTransformList[m_tCount].gameObject.activeSelf == false) {
				GUI.color = m_RedColor;
			} else {
				GUI.color = m_WhiteColor;
			}
			// Unchecking the open root clears the selection at level 0, which collapses it on the
			// next pass.
			if (m_HierarchySelection[0] == m_RootTransformList[m_tCount]) {
				m_tNoData = GUILayout.Toggle(true, m_RootTransformList[m_tCount].name, GUILayout.Height(32f));
				if (m_tNoData == false) {
					m_HierarchySelection[0] = null;
				} else if (m_RootTransformList[m_tCount].childCount > 0) {
					Draw_Children(m_HierarchySelection[0], 1);
				}
			} else {
				m_tNoData = GUILayout.Toggle(false, m_RootTransformList[m_tCount].name, GUILayout.Height(32f));
				if (m_tNoData) {
					m_HierarchySelection[0] = m_RootTransformList[m_tCount];
					m_SelectedTransfrom = m_HierarchySelection[0];
				}
			}
		}
	
		GUILayout.EndScrollView();
		
		GUI.DragWindow();
	}

	private void Draw_Children(Transform lRoot, int lLevel)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Space(20f);
		GUILayout.BeginVertical();
		
		Transform child;
		// Recurses only into the child stored at this level, so one branch of the tree is open at
		// a time.
		for (int i=0; i<lRoot.childCount; i++)
		{
			child = lRoot.GetChild(i);
			if (child != null) {
				if (child.gameObject.activeSelf == false) {
					GUI.color = m_RedColor;
				} else {
					GUI.color = m_WhiteColor;
				}
				if(lLevel < m_HierarchySelection.Count && m_HierarchySelection[lLevel] == child) { // the temp child is the SAME as my current selected child
					if( GUILayout.Toggle(true, child.name, GUILayout.Height(32f)) == false ){ // so the selected child and this temp child are the same, my previous value was true! ... but the GUI is now false
						m_HierarchySelection[lLevel] = null; // so the above if statement will be false next loop ... so we wont have to toggle this each loop!
					}else{ // my current selected child is the same as this temp child, and it is still true! 
						Draw_Children(m_HierarchySelection[lLevel], lLevel+1); // so we want to map everything on this tree @ this time
					}   
				}else if( GUILayout.Toggle(false, child.name, GUILayout.Height(32f))){  // the temp child is the NOT the same as my selected child ... so the (current selected) previous value was false && the NEW value is TRUE and this node is being toggled on for the FIRST time 
					// Selecting a node at a new depth appends it. Selecting at an existing depth
					// replaces that entry, and deeper entries that are no longer children of it
					// simply never match.
					if (lLevel >= m_HierarchySelection.Count) {
						m_HierarchySelection.Add(child);
					} else {
						m_HierarchySelection[lLevel] = child;
					}
					m_SelectedTransfrom = child;
				}
			}
			
		}
		
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
		
		GUI.color = m_WhiteColor;
	}
	
	private void HierarchyDisplayTransform(Transform lTransform)
	{
		if (lTransform != null) {
			// The toggle drives SetActive on every GUI pass, so clicking it turns the selected
			// object on or off.
			lTransform.gameObject.SetActive(GUILayout.Toggle(lTransform.gameObject.activeSelf, lTransform.name));
			if (m_HierarchyTransformLocal) {
				GUILayout.Label(string.Format("  localPos {0}", lTransform.localPosition.ToString("f3")));
				GUILayout.Label(string.Format("  localRot {0}", lTransform.localRotation.eulerAngles.ToString("f3")));
			} else {
				GUILayout.Label(string.Format("  WorldPos {0}", lTransform.position.ToString("f3")));
				GUILayout.Label(string.Format("  WorldRot {0}", lTransform.rotation.eulerAngles.ToString("f3")));
			}
			GUILayout.Label(string.Format("  localScale    {0}", lTransform.localScale.ToString("f3")));

			var tRenderer = lTransform.GetComponent<MeshRenderer>();
			if (tRenderer != null && tRenderer.material != null && tRenderer.material.mainTexture != null) {
				// A 100-unit preview of the renderer's main texture, drawn in the window's
				// top-right corner.
				GUI.DrawTexture( new Rect(m_WindowRect.width - 100f, 80f, 100f, 100f), tRenderer.material.mainTexture);
			}
		}
	}

	private void HierarchyRefresh()
	{
		m_ScrollPos = Vector2.zero;
		m_HierarchySelection[0] = null;
		m_SelectedTransfrom = null;
		// Collects the current scene's parentless transforms. Reopening the screen or pressing
		// Refresh also clears the selection.
		var lStore = GameObject.FindObjectsOfType<Transform>();
		m_RootTransformList = new List<Transform>();
		for(int i=0; i<lStore.Length; i++)
		{
			if (lStore[i].parent == null) {
				m_RootTransformList.Add(lStore[i]);
			}
		}
	}

	// ~~~~~~~~~~ Objects ~~~~~~~~~~
	private void Init_Objects()
	{
		m_UpdateScreen = null;
		m_DrawScreen = Draw_Objects;
		m_WindowRect.width = m_ScreenWidth * 0.75f;
		m_WindowRect.height = m_ScreenHeight * 0.75f;
		// The type list is closed, and the view starts on AnimationClip.
		m_ObjectDisplayType = false;
		m_ObjectType = eObjectTypes.AnimationClip;
		DoTitleBar();
		ObjectsRefresh();
	}

	private void Draw_Objects(int windowID)
	{
		if (TopBar(Init_Menu)) {
			return;
		}

		GUILayout.BeginHorizontal();
		// The button shows the current type and its count. Pressing it toggles between the type
		// picker and the object list.
		if (GUILayout.Button(string.Format("Type:{0} ({1})", m_ObjectType.ToString(), m_ObjectStore[(int)m_ObjectType].Count.ToString()), GUILayout.Height(40f))) {
			m_ScrollPos = Vector2.zero;
			m_ObjectDisplayType = !m_ObjectDisplayType;
		}
		GUILayout.EndHorizontal();
		
		if (m_ObjectDisplayType) {
			// ~~~~~~~~~~ OBJECT TYPES ~~~~~~~~~~
			GUILayout.BeginHorizontal();
			GUILayout.Space(m_WindowRect.width / 3f);
			GUILayout.BeginVertical();
				m_ScrollPos = GUILayout.BeginScrollView(m_ScrollPos);
				for(var i = eObjectTypes.AnimationClip; i < eObjectTypes._MAX; i++)
				{
					if (GUILayout.Button(string.Format("{0} ({1})", i.ToString(), m_ObjectStore[(int)i].Count.ToString()), GUILayout.Height(40f))) {
						m_ObjectType = i;
						m_ObjectDisplayType = false;
						m_ScrollPos = Vector2.zero;
					}
				}
				GUILayout.EndScrollView();
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
		} else {
			// ~~~~~~~~~~ OBJECTS ~~~~~~~~~~
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Refresh", GUILayout.Height(40f))) {
				ObjectsRefresh();
			}
			if (GUILayout.Button("Sort", GUILayout.Height(40f))) {
				m_ScrollPos = Vector2.zero;
				// Textures sort by pixel count, largest first; for example 1024x1024 comes before
				// 512x512. Other types sort by name, A to Z.
				if (m_ObjectType == eObjectTypes.Texture) {
					m_ObjectStore[(int)m_ObjectType].Sort(delegate(Object x, Object y) {
						var lValue = ((Texture)x).width * ((Texture)x).height;
						return(((Texture)y).width * ((Texture)y).height).CompareTo(lValue);
					});
				} else {
					m_ObjectStore[(int)m_ObjectType].Sort(delegate(Object x, Object y) {
						return(x.name.CompareTo(y.name));
					});
				}
			}
			GUILayout.EndHorizontal();
		
			// ~~~~~~~~~~ LIST OBJECTS ~~~~~~~~~~
			m_ScrollPos = GUILayout.BeginScrollView(m_ScrollPos);
			// The list is a snapshot from the last refresh, so objects loaded later appear only
			// after pressing Refresh.
			for(int i=0; i<m_ObjectStore[(int)m_ObjectType].Count; i++)
			{
				GUILayout.Label(ObjectDisplayName(m_ObjectStore[(int)m_ObjectType][i]));
			}
			GUILayout.EndScrollView();
		}
		GUI.DragWindow();
	}

	private void ObjectsRefresh()
	{
		m_ScrollPos = Vector2.zero;
		m_ObjectStore = new List<List<Object>>();
		var lAssembly = Assembly.Load("UnityEngine");
		if (lAssembly != null) {
			System.Type lType = null;
			for(var i = eObjectTypes.AnimationClip; i < eObjectTypes._MAX; i++)
			{
				// Plain names mostly do not resolve, so the type is then looked up in the
				// UnityEngine assembly as "UnityEngine.Name".
				lType = System.Type.GetType(i.ToString());
				if (lType == null) {
					lType = lAssembly.GetType("UnityEngine."+i.ToString());
				}
				// FindObjectsOfTypeAll also returns loaded assets and hidden objects, not only
				// scene objects.
				m_ObjectStore.Add(new List<Object>(Resources.FindObjectsOfTypeAll(lType)));
			}
		}
	}

	private string ObjectDisplayName(Object lObject)
	{
		var lName = "NULL";
		if (lObject != null) {
			if (string.IsNullOrEmpty(lObject.name)) {
				lName = "?NAME?";
			} else {
				lName = lObject.name;
			}
			var lType = ((System.Object)lObject).GetType().ToString();
			// Matches the exact runtime type name to append a detail: length in seconds for clips,
			// triangle index count for meshes, and pixel size for textures and sprites. Other
			// types show just the name.
			switch(lType) 
			{
			case "UnityEngine.AnimationClip":
				var tmp1 = (AnimationClip)lObject; 
				if (tmp1 != null) {
					lName += string.Format(" - {0}", tmp1.length.ToString());
				}
				break;
			case "UnityEngine.AudioClip":
				var tmp2 = (AudioClip)lObject; 
				if (tmp2 != null) {
					lName += string.Format(" - {0}", tmp2.length.ToString());
				}
				break;
			case "UnityEngine.Mesh":
				var tmp3 = (Mesh)lObject; 
				if (tmp3 != null) {
					lName += string.Format(" - {0}", tmp3.triangles.Length.ToString());
				}
				break;
			case "UnityEngine.MeshFilter":
				var tmp4 = (MeshFilter)lObject; 
				if (tmp4 != null) {
					lName += string.Format(" - {0}", tmp4.mesh.name);
				}
				break;
			case "UnityEngine.RenderTexture":
				var tmp5 = (RenderTexture)lObject; 
				if (tmp5 != null) {
					lName += string.Format(" - {0}x{1}", tmp5.width.ToString(), tmp5.height.ToString());
				}
				break;
			case "UnityEngine.Sprite":
				var tmp6 = (Sprite)lObject; 
				if (tmp6 != null) {
					lName += string.Format(" - {0}x{1}", tmp6.rect.width.ToString(), tmp6.rect.height.ToString());
				}
				break;
			case "UnityEngine.Texture":
			case "UnityEngine.Texture2D":
				var tmp7 = (Texture)lObject; 
				if (tmp7 != null) {
					lName += string.Format(" - {0}x{1}", tmp7.width.ToString(), tmp7.height.ToString());
				}
				break;
			}
		}
		return(lName);
	}

	// ~~~~~~~~~~ Helpers ~~~~~~~~~~
	private void Init_Helpers()
	{
		// The overlay starts 260 units wide with zero height, and its first repaint fits and
		// centres it.
		m_CalculateSize = true;

		m_WindowRect.width = 260f;
		m_WindowRect.height = 0f;
		DoTitleBar();

		// The chain always starts by counting the frame and the unscaled time, before any
		// per-second section reads them.
		m_UpdateScreen = Update_HelperStart;
		m_DrawScreen = Draw_Helpers;
		m_DrawSubScreen = null;

		// Each time the overlay opens, the frame-rate statistics restart.
		ResetFPS();
		
		if (m_FPS) {
			m_UpdateScreen += Update_HelperFPS;
			m_DrawSubScreen += Draw_HelpersFPS;
		}

		if (m_TimeControls) {
			m_DrawSubScreen += Draw_HelpersLine;
			m_DrawSubScreen += Draw_HelpersTimeControls;
		}

		if (m_GameTime) {
			m_UpdateScreen += Update_HelpersGameTime;
			m_DrawSubScreen += Draw_HelpersLine;
			m_DrawSubScreen += Draw_HelpersGameTime;
		}

		if (m_Memory) {
			m_UpdateScreen += Update_HelperMemory;
			m_DrawSubScreen += Draw_HelpersLine;
			m_DrawSubScreen += Draw_HelpersMemory;
		}

		if (m_Position) {
			m_DrawSubScreen += Draw_HelpersLine;
			m_DrawSubScreen += Draw_HelpersPosition;
		}

		if (m_Timer) {
			m_DrawSubScreen += Draw_HelpersLine;
			m_DrawSubScreen += Draw_HelpersTimers;
		}

		if (m_Custom) {
			m_DrawSubScreen += Draw_HelpersLine;
			m_DrawSubScreen += Draw_HelpersCustom;
		}

		if (m_Screenshot) {
			m_DrawSubScreen += Draw_HelpersLine;
			m_DrawSubScreen += Draw_HelpersScreenshot;
		}

		// Fitting the height and dragging are added last, so the fit measures every section drawn
		// above. In the update chain, Update_HelperFinish must run after the per-second updaters,
		// because they all test the same m_Timeleft before it subtracts the second.
		m_DrawSubScreen += CalculateWindowSize;
		m_DrawSubScreen += GUI.DragWindow;

		// have to be the last functions to work
		m_UpdateScreen += Update_HelperFinish;
	}

	/// <summary>
	/// Clears the frame-rate strings and statistics and the one-second accumulator, so min, max and
	/// average start over.
	/// </summary>
	private void ResetFPS()
	{
		m_fpsCurrentString = "";
		m_fpsMinString = "";
		m_fpsAverageString = "";
		m_fpsMaxString = "";
		m_MinFPS = 100;
		m_MaxFPS = 0;
		
		m_Timeleft = 0.0f;
		m_Frames = 0;
		m_FPSTotal = 0;
		m_FPSCount =0;
	}

	private void Update_HelperStart()
	{
		m_Frames ++;
		m_Timeleft += Time.unscaledDeltaTime;
	}

	private void Update_HelperFinish()
	{
		// Ends the update chain and ignores the result that EditorUpdateHelper returns.
		Update_HelperEnd();
	}

	private bool Update_HelperEnd()
	{
		// Subtracts exactly one second and keeps the remainder, so a run at 1.02 s starts the next
		// second at 0.02 s.
		if( m_Timeleft >= 1.0)
		{
			m_Timeleft -= 1.0f;
			return(true);
		}
		return(false);
	}

	//the functions below are for the helpers draw and update functions
	private void Draw_ExitHelpers()
	{
		// Init_Menu resets the tab through DoTitleBar, so the Helper tab is selected only after
		// that call.
		Init_Menu();
		m_ToolbarIndex = 1;
	}

	private void Draw_Helpers(int windowID)
	{
		if (TopBar(Draw_ExitHelpers)) {
			return;
		}

		// Draws the chained sections in the order Init_Helpers added them.
		m_DrawSubScreen();
	}

	private void Update_HelperFPS()
	{
		if( m_Timeleft >= 1.0)
		{
			// Frames divided by elapsed seconds: 61 frames over 1.016 s gives 60.0. The frame
			// count is reset here, while the time is reset by Update_HelperEnd.
			var lFPS = m_Frames/ m_Timeleft;
			if (lFPS < m_MinFPS) {
				m_MinFPS = lFPS;
			}
			if (lFPS > m_MaxFPS) {
				m_MaxFPS = lFPS;
			}
			m_FPSCount ++;
			m_FPSTotal += lFPS;
			
			m_fpsCurrentString = string.Format("{0}", lFPS.ToString("f1"));
			m_fpsMinString = string.Format("{0}", m_MinFPS.ToString("f1"));
			m_fpsMaxString = string.Format("{0}", m_MaxFPS.ToString("f1"));
			m_fpsAverageString = string.Format("{0}", (m_FPSTotal / m_FPSCount).ToString("f1"));
			
			m_Frames = 0;
		}
	}
	
	private void Draw_HelpersFPS()
	{
		GUILayout.BeginHorizontal();
		// An invisible button over the frame-rate row resets the statistics when tapped.
		if (GUI.Button(new Rect(0f, 40f, m_WindowRect.width, 28f), "")) {
			ResetFPS();
		}
		GUILayout.Label(m_fpsCurrentString);
		GUI.color = m_RedColor;
		GUILayout.Label(m_fpsMinString);
		GUI.color = m_YellowColor;
		GUILayout.Label(m_fpsAverageString);
		GUI.color = m_GreenColor;
		GUILayout.Label(m_fpsMaxString);
		GUILayout.EndHorizontal();
		GUI.color = m_WhiteColor;
	}

	private void Draw_HelpersLine()
	{
		GUILayout.Box("", "Line", GUILayout.Height(2f));
	}

	private void Draw_HelpersTimeControls()
	{
		// After a frame step, time freezes again as soon as a later frame draws this row. The
		// effect is one frame of normal-speed time.
		if (m_TimeStep > 0 && Time.frameCount > m_TimeStep) {
			m_TimeStep = 0;
			Time.timeScale = 0f;
		}
		GUILayout.BeginHorizontal();
		// Shows the time scale as a percentage, so the slow-motion button's 0.015 shows as 1.
		GUILayout.Label(string.Format("{0}", ((int)(100f * Time.timeScale)).ToString()), GUILayout.Width(32f));
		if (GUILayout.Button("<", GUILayout.Width(32f), GUILayout.Height(32f))) {
			Time.timeScale = 0.015f;
		}
		if (GUILayout.Button(">", GUILayout.Width(30f), GUILayout.Height(32f))) {
			Time.timeScale = 1f; 
		}
		if (GUILayout.Button("II", GUILayout.Width(30f), GUILayout.Height(32f))) {
			Time.timeScale = 0f;
		}
		if (GUILayout.Button(">I", GUILayout.Width(30f), GUILayout.Height(32f))) {
			m_TimeStep = Time.frameCount;
			Time.timeScale = 1f;
		}
		if (GUILayout.Button("x2", GUILayout.Width(30f), GUILayout.Height(32f))) {
			Time.timeScale = 2f;
		}
		if (GUILayout.Button("x4", GUILayout.Width(30f), GUILayout.Height(32f))) {
			Time.timeScale = 4f;
		}
		if (GUILayout.Button("x8", GUILayout.Width(30f), GUILayout.Height(32f))) {
			Time.timeScale = 8f;
		}
		GUILayout.EndHorizontal();
		// The slider and the buttons both write Time.timeScale directly.
		Time.timeScale = GUILayout.HorizontalSlider(Time.timeScale, 0f, 2f);
	}

	private void Update_HelpersGameTime()
	{
		if( m_Timeleft >= 1.0)
		{
			// The stopwatch labels are refreshed once per second, so they step in whole seconds
			// even though they show two decimals.
			m_GameTimeString1 = (Time.realtimeSinceStartup - m_GameDateTime1).ToString("f2");
			m_GameTimeString2 = (Time.realtimeSinceStartup - m_GameDateTime2).ToString("f2");
			m_GameTimeString3 = (Time.realtimeSinceStartup - m_GameDateTime3).ToString("f2");
		}
	}
	
	private void Draw_HelpersGameTime()
	{
		GUILayout.BeginHorizontal();
		// Pressing a stopwatch restarts it from the current realtime.
		if (GUILayout.Button(m_GameTimeString1, GUILayout.Height(32f))) {
			m_GameDateTime1 = Time.realtimeSinceStartup;
		}
		GUILayout.Space(4f);
		if (GUILayout.Button(m_GameTimeString2, GUILayout.Height(32f))) {
			m_GameDateTime2 = Time.realtimeSinceStartup;
		}
		GUILayout.Space(4f);
		if (GUILayout.Button(m_GameTimeString3, GUILayout.Height(32f))) {
			m_GameDateTime3 = Time.realtimeSinceStartup;
		}
		GUILayout.EndHorizontal();
	}
	
	private void Update_HelperMemory()
	{
		if( m_Timeleft >= 1.0)
		{
			// Converts bytes to megabytes by dividing by 1048576, so 268435456 bytes shows as
			// 256.0.
			m_MemString1 = string.Format("Used {0} MB", (UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong() / 1048576f).ToString("f1"));
			m_MemString2 = string.Format("Reserved {0} MB", (UnityEngine.Profiling.Profiler.GetTotalReservedMemoryLong() / 1048576f).ToString("f1"));
		}
	}
	
	private void Draw_HelpersMemory()
	{
		GUILayout.Label(m_MemString1);
		GUILayout.Label(m_MemString2);
	}
	
	private void Draw_HelpersPosition()
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label("1", GUILayout.Width(20));
		// Row 1 is the mouse position with y flipped, so it counts down from the top of the
		// screen.
		Draw_Value("X", 16, (int)Input.mousePosition.x, 100, "0000;0000;0000;");
		Draw_Value("Y", 16, (int)(Screen.height - Input.mousePosition.y), 100, "0000;0000;0000;");
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("2", GUILayout.Width(20));
		// Row 2 is the same position measured from the screen centre, so it can be negative.
		Draw_Value("X", 16, (int)(Input.mousePosition.x - (Screen.width / 2)), 100, "0000;0000;0000;");
		Draw_Value("Y", 16, (int)(Screen.height - Input.mousePosition.y) - (Screen.height / 2), 100, "0000;0000;0000;");
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("3", GUILayout.Width(20));
		GUILayout.Label(string.Format("{0}", Input.touchCount.ToString()));
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("4", GUILayout.Width(20));
		// Row 4 is the accelerometer. Its format drops the minus sign, and the colour carries the
		// sign instead.
		Draw_Value("X", 14, Input.acceleration.x, 60, "{0:0.00;0.00;0.00}");
		Draw_Value("Y", 14, Input.acceleration.y, 60, "{0:0.00;0.00;0.00}");
		Draw_Value("Z", 14, Input.acceleration.z, 60, "{0:0.00;0.00;0.00}");
		GUILayout.EndHorizontal();
	}

	private void Draw_Value(string lTitle, int lTitleWidth, int lPos, int lPosWidth, string lFormat)
	{
		GUI.color = m_WhiteColor;
		GUILayout.Label(lTitle, GUILayout.Width(lTitleWidth));
		// Zero is white, negative values are red and positive values are green.
		if(lPos == 0) { 
			GUI.color = m_WhiteColor;
		} else if (lPos < 0) {
			GUI.color = m_RedColor;
		} else {
			GUI.color = m_GreenColor;
		}
		// The negative section of the format has no minus sign, so -42 shows as "0042" in red.
		GUILayout.Label(lPos.ToString(lFormat), GUILayout.Width(lPosWidth));
		GUI.color = m_WhiteColor;
	}

	private void Draw_Value(string lTitle, int lTitleWidth, float lPos, int lPosWidth, string lFormat)
	{
		GUI.color = m_WhiteColor;
		GUILayout.Label(lTitle, GUILayout.Width(lTitleWidth));
		if(lPos == 0) { 
			GUI.color = m_WhiteColor;
		} else if (lPos < 0) {
			GUI.color = m_RedColor;
		} else {
			GUI.color = m_GreenColor;
		}
		// The float version formats with string.Format and a three-section pattern, which shows
		// two decimals without a sign.
		GUILayout.Label(string.Format(lFormat,lPos), GUILayout.Width(lPosWidth));
		GUI.color = m_WhiteColor;
	}

	private void Draw_HelpersTimers()
	{
		m_tNoData = true;
		if (m_CodeTimer != null) {
			for(m_tCount=0; m_tCount<m_CodeTimer.Count; m_tCount++)
			{
				// Only timers that have finished at least once are shown, each as its elapsed time
				// in milliseconds.
				if (m_CodeTimer[m_tCount].m_DisplayString != "") {
					GUILayout.Label(string.Format("T{0}:{1}", m_tCount.ToString(), m_CodeTimer[m_tCount].m_DisplayString));
					m_tNoData = false;
				}
			}
		}
		if (m_tNoData) {
			GUILayout.Label("~ NO CODE TIMERS ~");
		}
	}

	/// <summary>
	/// One slot of a code timer: the start time and state from _StartTimer, and the last result
	/// text from _EndTimer.
	/// </summary>
	protected class CodeTimer
	{
		public bool m_TimerStarted;
		public float m_Time;
		public string m_DisplayString = "";
	}
	
	private void Draw_HelpersCustom()
	{
		m_tNoData = true;
		if (m_CustomText != null) {
			for(int i=0; i<m_CustomText.Count; i++)
			{
				// Empty slots are skipped. A placeholder shows when every slot is empty.
				if (string.IsNullOrEmpty(m_CustomText[i]) == false) {
					GUILayout.Label(string.Format("C{0}:{1}", i.ToString(), m_CustomText[i]));
					m_tNoData = false;
				}
			}
		}
		if (m_tNoData) {
			GUILayout.Label("~ NO CUSTOM TEXT ~");
		}
	}

	private void Draw_HelpersScreenshot()
	{
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Take x1", GUILayout.Height(32f))) {
			HelpersInitScreenshot( 1 );
		}
		GUILayout.Space(4f);
		if (GUILayout.Button("Take x2", GUILayout.Height(32f))) {
			HelpersInitScreenshot( 2 );
		}
		GUILayout.Space(4f);
		if (GUILayout.Button("Take x4", GUILayout.Height(32f))) {
			HelpersInitScreenshot( 4 );
		}
		GUILayout.EndHorizontal();
	}
	
	private void HelpersInitScreenshot(int lScale)
	{
		// Hides the window and parks the current update hook, then captures on the next frame, so
		// the window is not in the image.
		m_ScaleScreenshot = lScale;
		m_OldDrawScreen = m_DrawScreen;
		m_DrawScreen = null;
		m_OldUpdateScreen = m_UpdateScreen;
		m_TimeStep = Time.frameCount;
		m_UpdateScreen = HelpersScreenshotStart;
	}

	private void HelpersScreenshotStart()
	{
		// The capture waits one frame after the window was hidden. The scale factor multiplies the
		// output resolution.
		if (Time.frameCount > m_TimeStep) {
			ScreenCapture.CaptureScreenshot(string.Format("Screenshot{0}.png", System.DateTime.Now.Ticks.ToString()), m_ScaleScreenshot);
			m_TimeStep = Time.frameCount; 
			m_UpdateScreen = HelpersScreenshotEnd;
		}
	}

	private void HelpersScreenshotEnd()
	{
		// Restores the window one frame after the capture, and clears the step counter it shares
		// with the time controls.
		if (Time.frameCount > m_TimeStep) {
			m_TimeStep = 0;
			m_DrawScreen = m_OldDrawScreen;
			m_UpdateScreen = m_OldUpdateScreen;
		}
	}

	// ~~~~~~~~~~ Custom Debug ~~~~~~~~~~
	protected void _StartTimer(int lTimerIndex)
	{
		// Five timer slots are created on first use.
		if (m_CodeTimer == null) {
			m_CodeTimer = new List<CodeTimer>();
			for(m_tCount = 0; m_tCount < 5;m_tCount++)
			{
				m_CodeTimer.Add(new CodeTimer()); 
			}
		}
		if (lTimerIndex < m_CodeTimer.Count) {
			m_CodeTimer[lTimerIndex].m_Time = Time.realtimeSinceStartup;
			m_CodeTimer[lTimerIndex].m_TimerStarted = true;
		}
	}
	
	protected void _EndTimer(int lTimerIndex)
	{
		if (m_CodeTimer != null && lTimerIndex < m_CodeTimer.Count) {
			if (m_CodeTimer[lTimerIndex].m_TimerStarted) {
				// Elapsed realtime in milliseconds with six decimals, so 0.0025 s shows as
				// "2.500000". Ending a timer that was not started leaves its old text in place.
				m_CodeTimer[lTimerIndex].m_DisplayString = ((Time.realtimeSinceStartup - m_CodeTimer[lTimerIndex].m_Time) * 1000f).ToString("f6");
				m_CodeTimer[lTimerIndex].m_TimerStarted = false;
			}
		}
	}

	protected int _CustomText(int lIndex, string lText)
	{
		// Six empty slots are created on first use.
		if (m_CustomText == null) {
			m_CustomText = new List<string>();
			m_CustomText.Add("");
			m_CustomText.Add("");
			m_CustomText.Add("");
			m_CustomText.Add("");
			m_CustomText.Add("");
			m_CustomText.Add("");
		}
		if (lIndex < m_CustomText.Count) {
			m_CustomText[lIndex] = lText;
			return(lIndex);
		}
		return(0);
	}

	private class CustomFunction
	{
		public CustomFunctionCallback m_Callback;
		public string m_DisplayName = "";
	}
	
	private class CustomToggles
	{
		public bool m_State;
		public CustomToggleCallback m_Callback;
		public string m_DisplayName = "";
	}
	
	private class CustomVariables
	{
		public float m_Value;
		public float m_Min;
		public float m_Max;
		public CustomVariablesCallback m_Callback;
		public string m_DisplayName = "";
	}
	
	/// <summary>
	/// The automatic-key counter is shared by functions, toggles and variables, so automatic keys
	/// never repeat across the three kinds.
	/// </summary>
	private int m_StoreKey = 1000000;

	protected int _AddFunction(int lID, string lName, CustomFunctionCallback lCallback)
	{
		if (m_CustomFunctions == null) {
			m_CustomFunctions = new Dictionary<int, CustomFunction>();
		}
		// -1 asks for the next automatic key. Any other ID is used exactly as given.
		if (lID == -1) {
			lID = m_StoreKey;
			m_StoreKey ++;
		}
		// An existing ID keeps its entry, whose name and callback are overwritten below.
		if (!m_CustomFunctions.ContainsKey(lID)) {
			var lFunction = new CustomFunction();
			m_CustomFunctions.Add(lID, lFunction);
		}
		m_CustomFunctions[lID].m_DisplayName = lName;
		m_CustomFunctions[lID].m_Callback = lCallback;
		return(lID);
	}
	
	protected void _RemoveFunction(int lID)
	{
		if (m_CustomFunctions != null && m_CustomFunctions.ContainsKey(lID)) {
			m_CustomFunctions.Remove( lID );
		}
	}
	
	protected void _RemoveAllFunctions()
	{
		if (m_CustomFunctions != null) {
			m_CustomFunctions.Clear();
		}
	}

	protected void _CallFunction(string lName)
	{
		if (m_CustomFunctions == null) {
			return;
		}
		// Stops at the first name match. A match with a null callback does nothing.
		var x = m_CustomFunctions.GetEnumerator();
		while(x.MoveNext())
		{
			if (lName == x.Current.Value.m_DisplayName) {
				if (x.Current.Value.m_Callback != null) {
					x.Current.Value.m_Callback();
				}
				break;
			}
		}
	}

	protected int _AddToggle(int lID, string lName, bool lState, CustomToggleCallback lCallback)
	{
		if (m_CustomToggles == null) {
			m_CustomToggles = new Dictionary<int, CustomToggles>();
		}
		// Toggles use the same -1 convention and the same shared key counter.
		if (lID == -1) {
			lID = m_StoreKey;
			m_StoreKey ++;
		}
		if (!m_CustomToggles.ContainsKey(lID)) {
			var lToggle = new CustomToggles();
			m_CustomToggles.Add(lID, lToggle);
		}
		m_CustomToggles[lID].m_DisplayName = lName;
		// The initial state is stored without calling the callback; only user clicks trigger it.
		m_CustomToggles[lID].m_State = lState;
		m_CustomToggles[lID].m_Callback = lCallback;
		return(lID);
	}
	
	protected void _RemoveToggle(int lID)
	{
		if (m_CustomToggles != null && m_CustomToggles.ContainsKey(lID)) {
			m_CustomToggles.Remove( lID );
		}
	}
	
	protected void _RemoveAllToggles()
	{
		if (m_CustomToggles != null) {
			m_CustomToggles.Clear();
		}
	}
	
	public int _CustomVariable(int lID, string lText, float lValue, float lMin, float lMax, CustomVariablesCallback lCallback)
	{
		if (m_CustomVariables == null) {
			m_CustomVariables = new Dictionary<int, CustomVariables>();
		}
		// Variables use the same -1 convention and the same shared key counter.
		if (lID == -1) {
			lID = m_StoreKey;
			m_StoreKey ++;
		}
		if (!m_CustomVariables.ContainsKey(lID)) {
			var lVariable = new CustomVariables();
			m_CustomVariables.Add(lID, lVariable);
		}
		m_CustomVariables[lID].m_DisplayName = lText;
		m_CustomVariables[lID].m_Min = lMin;
		m_CustomVariables[lID].m_Max = lMax;
		m_CustomVariables[lID].m_Value = lValue;
		m_CustomVariables[lID].m_Callback = lCallback;
		return(lID);
	}
	
	protected void _RemoveVariable(int lID)
	{
		if (m_CustomVariables != null && m_CustomVariables.ContainsKey(lID)) {
			m_CustomVariables.Remove( lID );
		}
	}
	
	protected void _RemoveAllVariables()
	{
		if (m_CustomVariables != null) {
			m_CustomVariables.Clear();
		}
	}

	// ~~~~~~~~~~ Profiler ~~~~~~~~~~
	private void Init_Profiler()
	{
		// Buffers are created on opening, so the graphs have arrays to read even before recording
		// starts.
		Profiler_Init();
		m_UpdateScreen = null;
		m_DrawScreen = Draw_Profiler;
		m_ScrollPos = Vector2.zero;
		m_WindowRect.width = m_ScreenWidth * 0.8f;
		m_WindowRect.height = m_ScreenHeight * 0.3f;
		DoTitleBar();
		// Makes 128 bars fit the window width: a 560-unit window gives bars 4 units wide.
		m_BarWidth = (int)(m_WindowRect.width / 128f);
		// The graph height is what remains after 130 units of title and controls.
		m_SectionHeight = m_WindowRect.height - 130f;
	}

	private void Draw_Profiler(int windowID)
	{
		if (TopBar(Init_Menu)) {
			return;
		}

		m_ToolbarIndex = GUILayout.Toolbar(m_ToolbarIndex, m_ProfilerToolbarLabels);
		var lRecord = GUILayout.Toggle(m_Profiler, "Record", GUILayout.Width(m_ButtonHalf));
		// Unlike the menu's toggle, this one does not call Profiler_Init, because Init_Profiler
		// already created the buffers.
		if (m_Profiler != lRecord) {
			m_Profiler = lRecord;
		}

		var lCode = m_ToolbarIndex;
		switch(lCode) 
		{
		case 0: // Delta Time
			GUILayout.Label(string.Format("Delta Time = {0} ---- FPS = {1}", m_SectionMax.ToString("f4"), (1f / m_SectionMax).ToString("f1")));
			GUILayout.Space(m_SectionHeight);
			GUILayout.BeginHorizontal();
			// Starts at the slot ProfilerRecord writes next and steps backwards, wrapping, so each
			// of the 128 slots is visited once.
			var lIndex = m_ProfilerIndex;
			m_SectionMax = 0f;
			for(int i=0; i<m_ProfilerFrames.Length; i++)
			{
				// Bar heights use the scale from the previous pass, so the largest recent sample
				// fills m_SectionHeight. With a height of 243.2 and a maximum of 0.05 s, a 0.025 s
				// frame gets a bar of about 121.6 units.
				GUILayout.Box("", "Bar1", GUILayout.Width(m_BarWidth), GUILayout.Height(-m_ProfilerFrames[lIndex] * m_SectionScale));
				if (m_ProfilerFrames[lIndex] > m_SectionMax) {
					m_SectionMax = m_ProfilerFrames[lIndex];
				}
				lIndex--;
				if (lIndex < 0) {
					lIndex = m_ProfilerFrames.Length - 1;
				}
			}
			GUILayout.EndHorizontal();
			// The maximum found in this pass sets the scale for the next pass, so the graph lags
			// by one GUI pass.
			m_SectionScale = 1f / m_SectionMax * m_SectionHeight;
			break;
		case 1: // Render
			GUILayout.Label(string.Format("Max Render Time = {0}", m_SectionRenderMax.ToString("f4")));
			GUILayout.Space(m_SectionHeight);
			GUILayout.BeginHorizontal();
			var lRenderIndex = m_ProfilerIndex;
			m_SectionRenderMax = 0f;
			for(int i=0; i<m_ProfilerRenderFrames.Length; i++)
			{
				// The render graph works the same way on the LateUpdate-to-OnGUI times.
				GUILayout.Box("", "Bar1", GUILayout.Height(-m_ProfilerRenderFrames[lRenderIndex] * m_SectionRenderScale));
				if (m_ProfilerRenderFrames[lRenderIndex] > m_SectionRenderMax) {
					m_SectionRenderMax = m_ProfilerRenderFrames[lRenderIndex];
				}
				lRenderIndex--;
				if (lRenderIndex < 0) {
					lRenderIndex = m_ProfilerRenderFrames.Length - 1;
				}
			}
			GUILayout.EndHorizontal();
			m_SectionRenderScale = 1f / m_SectionRenderMax * m_SectionHeight;
			break;
		}
		GUI.DragWindow();
	}

	private void Profiler_Init()
	{
		// Allocates only once, so turning recording off and on keeps the old samples.
		if (m_ProfilerFrames == null) {
			m_ProfilerFrames = new float[128];
			m_ProfilerRenderFrames = new float[128];
		}
	}

	private void ProfilerRecord()
	{
		// Writes the newest delta time, then advances the index with wraparound at 128.
		m_ProfilerFrames[m_ProfilerIndex] = Time.deltaTime;
		m_ProfilerIndex++;
		if (m_ProfilerIndex >= m_ProfilerFrames.Length) {
			m_ProfilerIndex = 0;
		}
	}

	// ~~~~~~~~~~ State ~~~~~~~~~~
	private void _State(eBehaviors lState)
	{
		// Only a Passive instance accepts a state change. A change to On installs the gesture
		// listener, and a change to Off drops the helper data and the log list.
		if (m_State == eBehaviors.Passive) {
			m_State = lState;
			switch (m_State)
			{
			case eBehaviors.On:
				Init_Inital();
				break;
			// Custom variables are not cleared here, unlike the other user data.
			case eBehaviors.Off:
				m_CodeTimer = null;
				m_CustomText = null;
				m_CustomFunctions = null;
				m_CustomToggles = null;
				m_ConsoleLog = null;
				break;
			}
		}
	}

	// ~~~~~~~~~~ Window ~~~~~~~~~~
	private void ScreenMatrix()
	{
		// Screens wider than the virtual width are scaled down to it. For example, 1080x1920 with
		// a virtual width of 700 gives a scale of about 1.543 and a virtual size of 700x1244.
		// Narrower screens use a scale of 1.
		if (Screen.width > m_ScreenScaleWidth) {
			m_tScale = new Vector3((float)Screen.width / (float)m_ScreenScaleWidth, (float)Screen.width / (float)m_ScreenScaleWidth, 1f);
			m_ScreenWidth = (int)(Screen.width / m_tScale.x);
			m_ScreenHeight = (int)(Screen.height / m_tScale.y);
		} else {
			m_tScale = Vector3.one;
			m_ScreenWidth = Screen.width;
			m_ScreenHeight = Screen.height;
		}
		// The matrix applies the same scale to x and y, so the GUI keeps its proportions.
		m_Matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, m_tScale);
	}

	private void DoTitleBar()
	{
		// Lays out the top bar from the current window width: the minimise button at 0, the title
		// from 40 to width-40, the exit button in the last 40 units, and the option button just
		// left of exit. Call this after setting m_WindowRect.width.
		m_TitleRect.x = 40f;
		m_TitleRect.y = 0f;
		m_TitleRect.width = m_WindowRect.width - 80f;
		m_TitleRect.height = 40f;
		m_ExitRect.x = m_WindowRect.width - 40f;
		m_ExitRect.y = 0f;
		m_ExitRect.width = 40f;
		m_ExitRect.height = m_TitleRect.height;
		m_MinimumRect = m_ExitRect;
		m_MinimumRect.x = 0f;
		m_OptionRect = m_ExitRect;
		m_OptionRect.x -= m_ExitRect.width;
		// Resets both tab indices, so each screen opens on its first tab.
		m_ToolbarIndex = 0;
		m_SubToolbarIndex = 0;
	}

	private bool TopBar(CustomFunctionCallback lExitCallback)
	{
		// The title box is drawn absolutely, and an equal layout space is reserved so the screen's
		// layout content starts below it.
		GUI.Box(m_TitleRect, m_MoonBugVersion);
		GUILayout.BeginVertical();
		GUILayout.Space(m_TitleRect.height);
		GUILayout.EndVertical();
		// Collapsing stores the window's position in a 200-wide bar. Returning true tells the
		// caller to stop drawing for this event.
		if (GUI.Button(m_MinimumRect, "^")) {
			m_Minimum = true;
			m_OLDWindowRect.x = m_WindowRect.x;
			m_OLDWindowRect.y = m_WindowRect.y;
			m_OLDWindowRect.width = 200f;
			m_OLDWindowRect.height = m_MinimumRect.height;
			return(true);
		}
		// Exit runs the screen's close action, which usually swaps m_DrawScreen. Returning true
		// skips the rest of the now-stale body.
		if (GUI.Button(m_ExitRect, "X")) {
			lExitCallback();
			return(true);
		}
		return(false);
	}

	private void TopBarMinimum(int windowID)
	{
		// Draws the collapsed bar. Restoring copies its position back, so a dragged bar moves the
		// full window.
		GUI.Box(m_TitleRect, m_MoonBugVersion);
		GUILayout.BeginVertical();
		GUILayout.Space(m_TitleRect.height);
		GUILayout.EndVertical();
		if (GUI.Button(m_MinimumRect, "v")) {
			m_Minimum = false;
			m_WindowRect.x = m_OLDWindowRect.x;
			m_WindowRect.y = m_OLDWindowRect.y;
		}
		GUI.DragWindow();
	}

	private void CalculateWindowSize()
	{
		// Layout rects are only real during Repaint, so the fit waits for that event. The height
		// becomes the bottom of the last laid-out control plus 4.
		if (m_CalculateSize && Event.current.type == EventType.Repaint) {
			m_CalculateSize = false;
			var lRect = GUILayoutUtility.GetLastRect();
			// A zero height marks a window that has not been fitted yet, which is then also
			// centred vertically. For example, a height of 300 on a 1244-high screen gives y =
			// 472.
			if (m_WindowRect.height == 0f) {
				m_WindowRect.height = lRect.yMax + 4f;
				m_WindowRect.y = (m_ScreenHeight - m_WindowRect.height) / 2f;
			} else {
				m_WindowRect.height = lRect.yMax + 4f;
			}
		}
	}

	private void CalculateViewSize()
	{
		// Does the same fit as CalculateWindowSize for the scroll view's content height, driven by
		// m_CalculateViewSize.
		if (m_CalculateViewSize && Event.current.type == EventType.Repaint) {
			m_CalculateViewSize = false;
			var lRect = GUILayoutUtility.GetLastRect();
			m_ScrollViewRect.height = lRect.yMax + 4f;
		}
	}

	/// <summary>
	/// One captured message. The Display method draws it as a row of the console.
	/// </summary>
	[System.Serializable]
	public class ConsoleLog
	{
		public string m_Text;
		public string m_Stack;
		public int m_Frame;
		public float m_Time;
		public LogType m_Type;
		public int m_Page;
		public bool m_Foldout;

		public ConsoleLog(string lCondition, string lStackTrace, LogType lType, int lPage)
		{
			m_Text = lCondition;
			m_Stack = lStackTrace;
			m_Type = lType;
			m_Page = lPage;
			// Frame and realtime are stamped when the entry is created, which is the moment the
			// log arrived.
			m_Frame = Time.frameCount;
			m_Time = Time.realtimeSinceStartup;
			m_Foldout = false;
		}
		
		public void Display(eLogPassage lLogPassage)
		{
			string TMP;
			// The prefix follows the console's passage setting. An unknown value falls back to the
			// bare text.
			switch (lLogPassage)
			{
			case eLogPassage.None:
				TMP = m_Text;
				break;
			case eLogPassage.Time:
				TMP = string.Format(LOG_DISPLAY_FORMAT, m_Time.ToString("f2"), m_Text);
				break;
			case eLogPassage.Frame:
				TMP = string.Format(LOG_DISPLAY_FORMAT, m_Frame.ToString(), m_Text);
				break;
			default:
				TMP = m_Text;
				break;
			}
			
			// The colour is set by type. Log entries on a named page are dimmed slightly so that
			// untagged logs stand out.
			switch (m_Type)
			{
			case LogType.Exception:
				GUI.contentColor = MoonBug.m_ExceptionLOGColor;
				break;
			case LogType.Error:
			case LogType.Assert:
				GUI.contentColor = MoonBug.m_ErrorLOGColor;
				break;
			case LogType.Warning:
				GUI.contentColor = MoonBug.m_WarningLOGColor;
				break;
			case LogType.Log:
				// Only a mask above 1 counts as paged. A mask of 1 is the default page.
				if (m_Page > 1) {
					GUI.contentColor = MoonBug.m_PageLOGColor;
				} else {
					GUI.contentColor = MoonBug.m_NormalLOGColor;
				}
				break;
			case LogType.Marker:
				GUI.contentColor = MoonBug.m_MarkerLOGColor;
				break;
			}
			// Entries with a stack get a button that folds their stack text open or closed. The
			// state is kept per entry, so it survives redraws.
			if (string.IsNullOrEmpty(m_Stack) == false) {
				GUILayout.BeginHorizontal();
				GUILayout.TextArea(TMP);
				
				if (GUILayout.Button("Stack", GUILayout.Width(80f))) {
					m_Foldout = !m_Foldout; 
				}
				GUILayout.EndHorizontal();
				if (m_Foldout) {
					GUILayout.TextArea(m_Stack);
				}
			} else {
				GUILayout.TextArea(TMP);
			}
		}
	}

	/// <summary>
	/// The signatures of the per-frame hook and of the helper sections. Both are used as multicast
	/// chains by Init_Helpers.
	/// </summary>
	private delegate void UpdateScreen();
	private delegate void DrawScreen();
}
