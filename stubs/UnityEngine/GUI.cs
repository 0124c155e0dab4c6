// Stand-in for Unity's immediate-mode GUI, input, screen and device values. No renderer: each
// control records what it draws (kind and text) in the frame's list, GUI.drawn, and buttons,
// toggles, toolbars and selection grids answer a click that the host queued on a text.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public struct GUIRecord
	{
		public string kind;
		public string text;
	}

	public class GUIStyle
	{
		public string name;

		public static implicit operator GUIStyle(string str)
		{
			return new GUIStyle { name = str };
		}
	}

	public sealed class GUISkin : ScriptableObject
	{
	}

	/// <summary>
	/// Sizes mean nothing without a renderer.
	/// </summary>
	public sealed class GUILayoutOption
	{
	}

	public enum EventType
	{
		Repaint = 7
	}

	public class Event
	{
		public EventType type = EventType.Repaint;

		/// <summary>
		/// The type is always Repaint in this stub, and each frame calls OnGUI once, unlike Unity,
		/// which calls OnGUI once per event and sets the type to Layout, Repaint, mouse or key
		/// events in turn.
		/// </summary>
		public static Event current { get; } = new Event();
	}

	public class GUI
	{
		public delegate void WindowFunction(int id);

		private static readonly List<string> s_Clicks = new List<string>();
		private static readonly Dictionary<int, float> s_Sliders = new Dictionary<int, float>();
		private static int s_SliderIndex;
		internal static float s_LayoutY;

		/// <summary>
		/// Stand-in: what the GUI drew in the last frame, in order.
		/// </summary>
		public static readonly List<GUIRecord> drawn = new List<GUIRecord>();

		public static Matrix4x4 matrix { get; set; }
		public static GUISkin skin { get; set; }
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static Color color { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static bool changed { get; set; }

		/// <summary>
		/// Stand-in: the first enabled button, toggle or toolbar option showing this text in the
		/// next frame is clicked.
		/// </summary>
		public static void Click(string text)
		{
			s_Clicks.Add(text);
		}

		/// <summary>
		/// Stand-in: the slider drawn in this position (0 first) in the next frame returns value.
		/// </summary>
		public static void Slide(int index, float value)
		{
			s_Sliders[index] = value;
		}

		internal static void BeginFrame()
		{
			drawn.Clear();
			changed = false;
			enabled = true;
			s_SliderIndex = 0;
			s_LayoutY = 0f;
		}

		internal static void Clear()
		{
			BeginFrame();
			s_Clicks.Clear();
			s_Sliders.Clear();
			GUIUtility.systemCopyBuffer = "";
		}

		internal static void Record(string lKind, string lText)
		{
			drawn.Add(new GUIRecord { kind = lKind, text = lText });
			s_LayoutY += 20f;
		}

		internal static bool TakeClick(string lText)
		{
			if (enabled && s_Clicks.Remove(lText))
			{
				changed = true;
				return true;
			}
			return false;
		}

		internal static float TakeSlider(float lValue, float lMin, float lMax)
		{
			float lSet;
			if (s_Sliders.TryGetValue(s_SliderIndex, out lSet))
			{
				// Only a dragged value is kept within the range; otherwise the value comes back as
				// given.
				s_Sliders.Remove(s_SliderIndex);
				lValue = Mathf.Clamp(lSet, Math.Min(lMin, lMax), Math.Max(lMin, lMax));
				changed = true;
			}
			s_SliderIndex++;
			return lValue;
		}

		internal static int TakeChoice(string lKind, int lSelected, string[] lTexts)
		{
			for (int i = 0; i < lTexts.Length; i++)
			{
				Record(lKind, lTexts[i]);
			}
			for (int i = 0; i < lTexts.Length; i++)
			{
				if (TakeClick(lTexts[i]))
				{
					return i;
				}
			}
			return lSelected;
		}

		/// <summary>
		/// Calls the window function at once; the clicks queued for this frame go to its controls.
		/// </summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			Record("Window", id.ToString());
			func(id);
			return clientRect;
		}

		public static void Box(Rect position, string text)
		{
			Record("Box", text);
		}

		public static bool Button(Rect position, string text)
		{
			Record("Button", text);
			return TakeClick(text);
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			Record("Texture", image.name);
		}

		/// <summary>
		/// An empty body in this stub, so windows never move, unlike Unity, which lets the user
		/// drag the window by its area.
		/// </summary>
		public static void DragWindow()
		{
		}
	}

	public class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }

		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		/// <summary>
		/// The scroll position comes back as given in this stub, since nothing can scroll it,
		/// unlike Unity, which returns the position the user scrolled to.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }

		public static void Space(float pixels)
		{
			GUI.s_LayoutY += pixels;
		}

		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			GUI.Record("Box", text);
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
			GUI.Record("Label", text);
		}

		/// <summary>
		/// The text comes back unchanged in this stub, since no typing reaches it, unlike Unity,
		/// which returns the text as the user edited it.
		/// </summary>
		public static string TextArea(string text, params GUILayoutOption[] options)
		{
			GUI.Record("TextArea", text);
			return text;
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			GUI.Record("Button", text);
			return GUI.TakeClick(text);
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			GUI.Record(value ? "Toggle On" : "Toggle Off", text);
			return GUI.TakeClick(text) ? !value : value;
		}

		public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options)
		{
			return GUI.TakeChoice("Toolbar", selected, texts);
		}

		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
		{
			return GUI.TakeChoice("SelectionGrid", selected, texts);
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			float lValue = GUI.TakeSlider(value, leftValue, rightValue);
			GUI.Record("Slider", lValue.ToString());
			return lValue;
		}
	}

	public class GUILayoutUtility
	{
		/// <summary>
		/// Each recorded control stands for one 20-unit row.
		/// </summary>
		public static Rect GetLastRect()
		{
			return new Rect(0f, Math.Max(0f, GUI.s_LayoutY - 20f), 100f, 20f);
		}
	}

	public class GUIUtility
	{
		/// <summary>
		/// This stub keeps the copied text in a property of its own, unlike Unity, which reads and
		/// writes the system clipboard.
		/// </summary>
		public static string systemCopyBuffer { get; set; } = "";
	}

	public enum KeyCode
	{
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		RightAlt = 307
	}

	public enum DeviceOrientation
	{
		Unknown
	}

	public enum ScreenOrientation
	{
		LandscapeLeft = 3
	}

	public enum DeviceType
	{
		Desktop = 3
	}

	public enum AudioSpeakerMode
	{
		Stereo = 2
	}

	public struct Touch
	{
		public Vector2 position;
	}

	public class Input
	{
		private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		private static Touch[] s_Touches = new Touch[0];

		/// <summary>
		/// Stand-in: the mouse position the host sets.
		/// </summary>
		public static Vector3 mousePosition { get; set; }
		/// <summary>
		/// A fixed zero vector in this stub, unlike Unity, which reports the device's accelerometer
		/// reading.
		/// </summary>
		public static Vector3 acceleration { get { return Vector3.zero; } }
		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Unknown; } }
		public static int touchCount { get { return s_Touches.Length; } }

		/// <summary>
		/// Stand-in: holds or releases a key; a key pressed now counts as down in the next frame.
		/// </summary>
		public static void SetKey(KeyCode key, bool held)
		{
			if (held && s_Held.Add(key))
			{
				s_Down.Add(key);
			}
			else if (!held)
			{
				s_Held.Remove(key);
			}
		}

		/// <summary>
		/// Stand-in: the fingers on the screen, by position.
		/// </summary>
		public static void SetTouches(params Vector2[] positions)
		{
			s_Touches = positions.Select(p => new Touch { position = p }).ToArray();
		}

		public static Touch GetTouch(int index)
		{
			return s_Touches[index];
		}

		public static bool GetKey(KeyCode key)
		{
			return s_Held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_Down.Contains(key);
		}

		/// <summary>
		/// Names as Unity spells them: "0" to "9", "a", "right alt".
		/// </summary>
		public static bool GetKeyDown(string name)
		{
			// Only digit names and names matching a KeyCode member here parse, and this enum has
			// just digits and RightAlt, so "a" throws in this stub, unlike Unity, which knows
			// every key name.
			string lName = name.Length == 1 && char.IsDigit(name[0]) ? "Alpha" + name : name.Replace(" ", "");
			return GetKeyDown((KeyCode)Enum.Parse(typeof(KeyCode), lName, true));
		}

		public static string[] GetJoystickNames()
		{
			return new string[0];
		}

		internal static void EndFrame()
		{
			s_Down.Clear();
		}

		internal static void Clear()
		{
			s_Held.Clear();
			s_Down.Clear();
			s_Touches = new Touch[0];
			mousePosition = Vector3.zero;
		}
	}

	public class Screen
	{
		/// <summary>
		/// Stand-in: the host may set the screen size.
		/// </summary>
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		/// <summary>
		/// A fixed 96 in this stub, unlike Unity, which reports the display's DPI, or 0 when it is
		/// unknown.
		/// </summary>
		public static float dpi { get { return 96f; } }
		public static ScreenOrientation orientation { get { return ScreenOrientation.LandscapeLeft; } }
		/// <summary>
		/// The refresh rate is a fixed 60 in this stub, unlike Unity, which reports the display's
		/// own rate.
		/// </summary>
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
	}

	public class SystemInfo
	{
		public static string deviceModel { get { return RuntimeInformation.OSArchitecture.ToString(); } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static string deviceUniqueIdentifier { get { return Environment.MachineName.GetHashCode().ToString("x8"); } }
		public static bool supportsVibration { get { return false; } }
		public static bool supportsGyroscope { get { return false; } }
		public static bool supportsAccelerometer { get { return false; } }
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static string graphicsDeviceVendor { get { return "none"; } }
		public static string graphicsDeviceVersion { get { return "none"; } }
		public static int graphicsMemorySize { get { return 0; } }
		public static int graphicsShaderLevel { get { return 0; } }
		public static int maxTextureSize { get { return 0; } }
		public static bool supportsShadows { get { return false; } }
		public static bool supportsImageEffects { get { return false; } }
		public static bool supportsSparseTextures { get { return false; } }
		public static bool supportsRenderToCubemap { get { return false; } }
	}

	public class AudioSettings
	{
		public static AudioSpeakerMode speakerMode { get { return AudioSpeakerMode.Stereo; } }
	}

	public class QualitySettings
	{
		private static int s_Level = 3;

		public static string[] names { get { return new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }; } }
		public static int GetQualityLevel() { return s_Level; }
		public static void SetQualityLevel(int index) { s_Level = index; }
	}

	public static class ScreenCapture
	{
		/// <summary>
		/// Stand-in: where the last screenshot went.
		/// </summary>
		public static string lastCapturePath { get; private set; }

		/// <summary>
		/// No renderer: writes a blank (black) placeholder PNG of the screen size times superSize,
		/// under persistentDataPath when the name is relative.
		/// </summary>
		public static void CaptureScreenshot(string filename, int superSize)
		{
			int lWidth = Screen.width * Math.Max(1, superSize);
			int lHeight = Screen.height * Math.Max(1, superSize);
			MemoryStream lRaw = new MemoryStream();
			using (ZLibStream lZip = new ZLibStream(lRaw, CompressionLevel.Fastest, true))
			{
				byte[] lRow = new byte[lWidth + 1];
				for (int y = 0; y < lHeight; y++)
				{
					lZip.Write(lRow, 0, lRow.Length);
				}
			}
			MemoryStream lPng = new MemoryStream();
			lPng.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] lHeader = new byte[13];
			WriteInt(lHeader, 0, lWidth);
			WriteInt(lHeader, 4, lHeight);
			lHeader[8] = 8;
			WriteChunk(lPng, "IHDR", lHeader);
			WriteChunk(lPng, "IDAT", lRaw.ToArray());
			WriteChunk(lPng, "IEND", new byte[0]);
			Directory.CreateDirectory(Application.persistentDataPath);
			lastCapturePath = Path.Combine(Application.persistentDataPath, filename);
			File.WriteAllBytes(lastCapturePath, lPng.ToArray());
		}

		private static void WriteInt(byte[] lBuffer, int lOffset, int lValue)
		{
			lBuffer[lOffset] = (byte)(lValue >> 24);
			lBuffer[lOffset + 1] = (byte)(lValue >> 16);
			lBuffer[lOffset + 2] = (byte)(lValue >> 8);
			lBuffer[lOffset + 3] = (byte)lValue;
		}

		private static void WriteChunk(Stream lStream, string lType, byte[] lData)
		{
			byte[] lBody = System.Text.Encoding.ASCII.GetBytes(lType).Concat(lData).ToArray();
			uint lCrc = 0xFFFFFFFF;
			foreach (byte lByte in lBody)
			{
				lCrc ^= lByte;
				for (int k = 0; k < 8; k++)
				{
					lCrc = (lCrc & 1) != 0 ? 0xEDB88320 ^ (lCrc >> 1) : lCrc >> 1;
				}
			}
			byte[] lNumbers = new byte[8];
			WriteInt(lNumbers, 0, lData.Length);
			WriteInt(lNumbers, 4, (int)~lCrc);
			lStream.Write(lNumbers, 0, 4);
			lStream.Write(lBody, 0, lBody.Length);
			lStream.Write(lNumbers, 4, 4);
		}
	}

	public class WWW
	{
		public static string EscapeURL(string s)
		{
			return System.Net.WebUtility.UrlEncode(s);
		}
	}
}
