/*
 * Tests for the MoonBug debug overlay, driven through the scene. Settings are applied as
 * serialized data and frames are played with StandIn. Buttons are clicked by their text, and the
 * overlay's output is read back from what GUI drew. Place, Click, Drawn and Logs are the helpers
 * each test relies on, and a click needs two frames: one to take it, one to redraw. The tests
 * cover the log console and its filter, the menu and its screens, the helper rows, the user tab,
 * the exception popup, the editor entry points and the passive state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class MoonBugTests : EngineTest
	{
		/// <summary>
		/// A MoonBug in the scene, its serialized settings given as the inspector would.
		/// </summary>
		private static MoonBug Place(string lSettings = "{}")
		{
			// The object is inactive while the settings are overwritten. The component's Awake and
			// OnEnable therefore run only on SetActive(true), with the settings already in place,
			// and the frame played after lets Start run.
			GameObject lObject = new GameObject("MoonBug");
			lObject.SetActive(false);
			MoonBug lMoonBug = lObject.AddComponent<MoonBug>();
			JsonUtility.FromJsonOverwrite(lSettings, lMoonBug);
			lObject.SetActive(true);
			StandIn.PlayFrame();
			return lMoonBug;
		}

		private static void Click(params string[] lTexts)
		{
			foreach (string lText in lTexts)
			{
				GUI.Click(lText);
			}
			// One frame takes the clicks, the next draws what they did.
			StandIn.PlayFrames(2);
		}

		private static string[] Drawn(string lKind)
		{
			// GUI records each drawn control as a kind and a text; this picks out the texts of one
			// kind, in drawing order.
			return GUI.drawn.Where(r => r.kind == lKind).Select(r => r.text).ToArray();
		}

		private static string[] Logs()
		{
			// Drops the text areas holding stack traces, which contain "   at ", and cuts each
			// line's time prefix up to " ~ ". For example, "12.34 ~ careful" gives "careful".
			return Drawn("TextArea").Where(t => !t.Contains("   at ")).Select(t => t.Substring(t.IndexOf(" ~ ") + 3)).ToArray();
		}

		private static void OpenConsole()
		{
			// Show opens the menu, and the Console button then opens the log page.
			MoonBug.Show();
			Click("Console");
		}

		[Fact]
		public void M1_M3_LogsFillTheConsoleWhichPausesClearsMarksMailsAndFilters()
		{
			// m_MaxLogs 4 keeps the console to four entries.
			Place("{\"m_MaxLogs\":4}");
			MoonBug.Log("[Net] hello");
			Debug.LogWarning("careful");
			MoonBug.LogError("bad");
			MoonBug.LogException(new InvalidOperationException("boom"));
			MoonBug.Log("to console", true);
			OpenConsole();
			// The ring buffer holds the last 4, oldest first.
			Assert.Equal(new[] { "careful", "bad", "boom", "to console" }, Logs());
			Assert.Contains("Stack", Drawn("Button"));
			// The raw line carries the time, with two decimals, before " ~ ".
			Assert.Matches(@"^\d+\.\d\d ~ careful$", Drawn("TextArea")[0]);
			// A marker enters the full ring as a log line does, in time order.
			Click("Marker");
			MoonBug.Log("after");
			StandIn.PlayFrame();
			// Seven entries have now been logged, and only the last four are kept.
			Assert.Equal(new[] { "boom", "to console", ">>>   MARKER 0   <<<", "after" }, Logs());

			Click("Stack");
			Assert.Contains(Drawn("TextArea"), t => t.Contains("   at "));
			Click("Pause");
			MoonBug.Log("paused");
			Click("UnPause");
			// Clear empties the console, so only what is logged after it remains.
			Click("Clear");
			MoonBug.Log("[Net] again");
			Click("Marker");
			// Tagged pages stay hidden until the Filter tab shows them.
			Assert.Equal(new[] { ">>>   MARKER 1   <<<" }, Logs());

			Click("E-Mail");
			// The mailed body begins with "Version = 1.0" percent-encoded. It holds each entry
			// behind its type tag, e.g. "<Log>[Net] again", with spaces as %20 rather than the +
			// that EscapeURL gives.
			Assert.StartsWith("mailto:?subject=&body=Version%20%3D%201.0", Application.lastOpenedURL);
			Assert.Contains(WWW.EscapeURL("<Log>[Net] again").Replace("+", "%20"), Application.lastOpenedURL);
			// In the editor, E-Mail Filter is expected to put the text in the copy buffer instead
			// of opening a mail.
			Application.isEditor = true;
			Click("E-Mail Filter");
			Assert.Contains("<Marker>>>>   MARKER 1   <<<", GUIUtility.systemCopyBuffer);

			// Filter: no Log entries, and the Net page off.
			MoonBug.LogWarning("[Net] warned");
			Click("Filter");
			// Three entries ("[Net] again", the marker and "[Net] warned") out of the limit of 4.
			Assert.Contains("Logs: 3/4 ", Drawn("Label"));
			Assert.Contains("Net", Drawn("Toggle Off"));
			Click("Net", "Log");
			Assert.Contains("Net", Drawn("Toggle On"));
			Click("Console");
			// After these clicks the Net page is on and Log entries are hidden, so the warning
			// shows and "[Net] again" does not.
			Assert.Equal(new[] { ">>>   MARKER 1   <<<", "[Net] warned" }, Logs());
		}

		[Fact]
		public void M2_MenuOpensByKeysOrTouchesMinimisesScalesAndSetsQuality()
		{
			// Nothing is drawn until the menu is opened.
			Place();
			Assert.Empty(GUI.drawn);
			// Holding right Alt together with 0 opens the menu.
			Input.SetKey(KeyCode.RightAlt, true);
			Input.SetKey(KeyCode.Alpha0, true);
			StandIn.PlayFrame();
			// Skip(2) passes over the window's own "^" and "X" buttons; the rest are the screens
			// and the scale steps.
			Assert.Equal(new[] { "Console", "Application", "Hierarchy", "System", "Objects", "Profiler", "-2", "-1", "0", "+1", "+2" }, Drawn("Button").Skip(2).ToArray());
			Assert.Equal(-1, Application.targetFrameRate);
			// The first slider is set to 30, and targetFrameRate takes that value over the next
			// click's frames.
			GUI.Slide(0, 30f);
			Click("+1");
			Assert.Equal(30, Application.targetFrameRate);
			StandIn.PlayFrame();
			// The scale step leaves the GUI scaled horizontally by 1280 / 600 on a 1280-wide
			// screen.
			Assert.Equal(1280f / 600f, GUI.matrix.m_Scale.x);
			Click("^");
			// "^" minimises and "v" restores, each changing the window's drawn title.
			Assert.Equal(new[] { "257" }, Drawn("Window"));
			Click("v");
			Assert.Equal(new[] { "512" }, Drawn("Window"));
			Click("Quality");
			Click("Low");
			// "Low" is expected to select quality level 1.
			Assert.Equal(1, QualitySettings.GetQualityLevel());
			Click("X");
			Assert.Empty(GUI.drawn);

			Input.SetKey(KeyCode.RightAlt, false);
			Application.platform = RuntimePlatform.Android;
			// On Android, with no keys held, three touches (at the left edge, the right edge and
			// near the top of the screen) open the menu instead.
			Input.SetTouches(new Vector2(5f, 300f), new Vector2(1275f, 300f), new Vector2(600f, 10f));
			StandIn.PlayFrame();
			Assert.Contains("Console", Drawn("Button"));
		}

		[Fact]
		public void M4_To_M8_ScreensShowTheApplicationSceneSystemObjectsAndProfiler()
		{
			Place();
			// Page 0 of the Application screen gets custom text; page 1 has none.
			MoonBug.ApplicationData(0, "Build 42");
			GameObject lWorld = new GameObject("World");
			lWorld.transform.localPosition = new Vector3(10f, 0f, 5f);
			// This quaternion turns the parent 90 degrees about Y.
			lWorld.transform.localRotation = new Quaternion(0f, 0.70710678f, 0f, 0.70710678f);
			lWorld.transform.localScale = new Vector3(2f, 2f, 2f);
			GameObject lTree = new GameObject("Tree");
			lTree.transform.parent = lWorld.transform;
			lTree.transform.localPosition = new Vector3(1f, 0f, 0f);
			new Mesh { name = "rock", triangles = new int[6] };
			new Mesh { name = "bush", triangles = new int[3] };
			MoonBug.Show();
			StandIn.PlayFrame();
			Click("Application");
			Assert.Contains("Build 42", Drawn("Label"));
			Click("Page 1");
			Assert.Contains("NO DATA!", Drawn("Label"));

			Click("X", "Hierarchy");
			StandIn.PlayFrame();
			// The first click on World lists its child Tree, and the second is expected to
			// deactivate World.
			Click("World");
			Assert.Contains("Tree", Drawn("Toggle Off"));
			Assert.Contains("  localPos (10.000, 0.000, 5.000)", Drawn("Label"));
			Click("World");
			Assert.False(lWorld.activeSelf);
			// The child's world position under a turned, scaled parent.
			Click("Tree");
			Click("Local Transform");
			// Tree's local (1, 0, 0) is scaled by 2 to (2, 0, 0), turned 90 degrees about Y to (0,
			// 0, -2) and moved by (10, 0, 5), giving (10, 0, 3).
			Assert.Contains("  WorldPos (10.000, 0.000, 3.000)", Drawn("Label"));
			Click("Refresh");
			Assert.DoesNotContain("World", Drawn("Toggle Off"));

			Click("X", "System");
			StandIn.PlayFrame();
			Assert.Contains("Unity Version : stand-in", Drawn("Label"));
			Click("OS");
			// The OS page shows this machine's name.
			Assert.Contains("Device Name : " + Environment.MachineName, Drawn("Label"));
			Click("Device");
			Assert.Contains("Display : 1280 x 720", Drawn("Label"));

			Click("X", "Objects");
			StandIn.PlayFrame();
			// Each type button shows how many objects of that type are loaded, so the two meshes
			// made above give "Mesh (2)".
			Click("Type:AnimationClip (0)");
			Click("Mesh (2)");
			// Each mesh line holds its name and the length of its triangles array.
			Assert.Equal(new[] { "rock - 6", "bush - 3" }, Drawn("Label"));
			Click("Sort");
			Assert.Equal(new[] { "bush - 3", "rock - 6" }, Drawn("Label"));

			Click("X", "Record");
			StandIn.PlayFrames(3);
			Click("Profiler");
			StandIn.PlayFrame();
			// At a frame time of 1/60 s the Profiler shows 0.0167 s and 60 FPS.
			Assert.Contains("Delta Time = 0.0167 ---- FPS = 60.0", Drawn("Label"));
			new GameObject("slow").AddComponent<SlowLateUpdate>();
			Click("Render");
			// "Max Render Time = " is 18 characters, so Substring(18) leaves the number. The 10 ms
			// sleep must show as at least 5 ms.
			string lRender = Drawn("Label").Single(t => t.StartsWith("Max Render Time = "));
			Assert.True(float.Parse(lRender.Substring(18), System.Globalization.CultureInfo.InvariantCulture) >= 0.005f, lRender);
		}

		private class SlowLateUpdate : MonoBehaviour
		{
			/// <summary>
			/// Sleeps 10 ms each frame, which the Render page is expected to count in its maximum.
			/// </summary>
			private void LateUpdate()
			{
				System.Threading.Thread.Sleep(10);
			}
		}

		[Fact]
		public void M9_HelpersShowFpsTimersTextTimeControlsAndTakeScreenshots()
		{
			Place();
			MoonBug.Show();
			StandIn.PlayFrame();
			Click("Helper");
			Click("Frame Rate", "Game Time");
			// Game Time alone enables the Helpers button; ShowFPS then leaves only the FPS row.
			Click("Helpers");
			Assert.Equal(new[] { "^", "X", "", "", "" }, Drawn("Button"));
			MoonBug.ShowFPS();
			// 62 frames at 1/60 s pass more than one second, after which all four figures read
			// 60.0.
			StandIn.PlayFrames(62);
			Assert.Equal(new[] { "60.0", "60.0", "60.0", "60.0" }, Drawn("Label"));
			Assert.Equal(new[] { "^", "X", "" }, Drawn("Button"));
			// The reset clears the max too: after it, a slower second gives every figure alike.
			Click("");
			// 20 frames of 0.05 s make one second at 20 FPS, so no figure can stay at 60.0.
			StandIn.PlayFrames(20, 0.05f);
			Assert.Single(Drawn("Label").Distinct());
			Assert.NotEqual("60.0", Drawn("Label")[0]);

			MoonBug.Show();
			StandIn.PlayFrame();
			Click("Helper");
			Click("Time Controls", "Memory", "Mouse Position", "Code Timers", "Custom Text", "Screenshot");
			Click("Helpers");
			// Ending a timer that was never started must not throw. The figure checked comes from
			// the 30 ms sleep between StartTimer and EndTimer.
			MoonBug.EndTimer(3);
			MoonBug.StartTimer(3);
			System.Threading.Thread.Sleep(30);
			MoonBug.EndTimer(3);
			MoonBug.CustomText(1, "hello");
			Input.mousePosition = new Vector3(640f, 360f, 0f);
			StandIn.PlayFrames(60);
			Assert.Contains(Drawn("Label"), t => t.StartsWith("Used ") && t.EndsWith(" MB"));
			Assert.Contains(Drawn("Label"), t => t.StartsWith("Reserved ") && t.EndsWith(" MB"));
			// Mouse position labels are four-digit and zero-padded, and Y counts from the top of
			// the 720-pixel screen. So (640, 360) shows Y 0360 and (0, 720) shows 0000.
			Assert.Contains("1|X|0640|Y|0360|2|X|0000|Y|0000", string.Join("|", Drawn("Label")));
			Input.mousePosition = new Vector3(0f, 720f, 0f);
			StandIn.PlayFrame();
			Assert.Contains("1|X|0000|Y|0000", string.Join("|", Drawn("Label")));
			Click("II");
			// "II" sets timeScale to 0, and "x4" then sets it to 4.
			Assert.Equal(0f, Time.timeScale);
			Click("x4");
			Assert.Equal(4f, Time.timeScale);
			string lTimer = Drawn("Label").Single(t => t.StartsWith("T3:"));
			// After "T3:" is cut off, the figure must be at least the 30 ms slept.
			Assert.True(float.Parse(lTimer.Substring(3), System.Globalization.CultureInfo.InvariantCulture) >= 30f, lTimer);
			Assert.Contains("C1:hello", Drawn("Label"));

			Click("Take x2");
			StandIn.PlayFrames(2);
			byte[] lPng = File.ReadAllBytes(ScreenCapture.lastCapturePath);
			Assert.Equal(new byte[] { 137, 80, 78, 71 }, lPng.Take(4).ToArray());
			// Bytes 18 and 19 are the low half of the PNG header's big-endian width: 2560 for the
			// 1280-pixel screen taken at x2.
			Assert.Equal(2560, (lPng[18] << 8) | lPng[19]);
			StandIn.PlayFrame();
			// Once the capture frames have passed, the button reads "Take x2" again.
			Assert.Contains("Take x2", Drawn("Button"));
		}

		[Fact]
		public void M10_UserTabCallsFunctionsTogglesAndVariables()
		{
			Place();
			// Nothing to remove or call yet.
			MoonBug.RemoveFunction(1);
			MoonBug.RemoveAllFunctions();
			MoonBug.RemoveToggle(1);
			MoonBug.RemoveAllVariables();
			MoonBug.CallFunction("Reset World");
			List<string> lCalls = new List<string>();
			// -1 leaves the id to the overlay, which the test expects to be 1000000.
			int lReset = MoonBug.AddFunction(-1, "Reset World", () => lCalls.Add("reset"));
			MoonBug.AddToggle(1, "God Mode", false, s => lCalls.Add("god " + s));
			MoonBug.AddVariable(2, "Speed", 1f, 0f, 5f, v => lCalls.Add("speed " + v));
			MoonBug.CallFunction("Reset World");
			MoonBug.Show();
			StandIn.PlayFrame();
			Click("User");
			Click("Reset World");
			Click("Toggle");
			Click("God Mode");
			Click("Variable");
			GUI.Slide(0, 3f);
			StandIn.PlayFrame();
			// "reset" appears twice, once from CallFunction by name and once from the button. The
			// toggle reports its new state True, and the slider its value 3.
			Assert.Equal(new[] { "reset", "reset", "god True", "speed 3" }, lCalls);
			Assert.Equal(1000000, lReset);
			MoonBug.RemoveFunction(lReset);
			MoonBug.RemoveAllToggles();
			Click("Function");
			// With the function removed, the Function page draws its empty-list label.
			Assert.Contains("NO CUSTOM FUNCTIONS", Drawn("Label"));
		}

		[Fact]
		public void M11_AnErrorOpensTheExceptionPopupAndHaltThrows()
		{
			Place();
			MoonBug.ExceptionPopup(true);
			// Plain logs leave the popup closed; an error then opens it with its message.
			Debug.Log("fine");
			StandIn.PlayFrame();
			Assert.Empty(GUI.drawn);
			Debug.LogError("it broke");
			StandIn.PlayFrame();
			Assert.Contains("it broke", Drawn("Label"));
			Click("X");
			Assert.Empty(GUI.drawn);
			MoonBug.ExceptionPopup(true, true);
			// With the second argument set, LogException is expected to throw.
			Assert.Throws<Exception>(() => MoonBug.LogException(new Exception("halt")));
		}

		[Fact]
		public void M12_EditorHelpersDrawWhereTheEditorAsks()
		{
			Place();
			MoonBug.Log("line");
			// These entry points draw at once, without a frame being played.
			MoonBug.EditorDrawHelper();
			Assert.Contains("x8", Drawn("Button"));
			Assert.True(MoonBug.EditorScreenshot());
			Assert.Contains("Take x4", Drawn("Button"));
			Assert.True(MoonBug.EditorUserMenu(200f));
			Assert.Contains("NO CUSTOM FUNCTIONS", Drawn("Label"));
			// Draw_LogInit sets the log area before Draw_Log draws into it.
			MoonBug.Draw_LogInit(new Rect(0f, 0f, 400f, 300f));
			MoonBug.Draw_Log();
			Assert.Contains("line", Logs());
			StandIn.PlayFrame(0.5f);
			Assert.False(MoonBug.EditorUpdateHelper());
			Assert.True(MoonBug.EditorUpdateHelper());
		}

		[Fact]
		public void M13_StateLeavesPassiveOnce()
		{
			// m_State 0 starts the overlay passive, so the key chord opens nothing.
			Place("{\"m_State\":0}");
			Input.SetKey(KeyCode.RightAlt, true);
			Input.SetKey(KeyCode.Alpha0, true);
			StandIn.PlayFrame();
			Assert.Empty(GUI.drawn);
			MoonBug.State(MoonBug.eBehaviors.On);
			MoonBug.State(MoonBug.eBehaviors.Off);
			// After On then Off, logs are kept, and pressing 0 afresh makes a new key press that
			// opens the menu.
			Input.SetKey(KeyCode.Alpha0, false);
			Input.SetKey(KeyCode.Alpha0, true);
			MoonBug.Log("kept");
			StandIn.PlayFrame();
			Click("Console");
			StandIn.PlayFrame();
			Assert.Equal(new[] { "kept" }, Logs());

			// In a fresh scene, going from passive straight to Off is expected to drop logs, raise
			// no log event and ignore the key chord. Show still opens the console, which is empty.
			StandIn.Reset();
			Place("{\"m_State\":0}");
			MoonBug.State(MoonBug.eBehaviors.Off);
			int lRaised = 0;
			Application.logMessageReceived += (c, st, t) => lRaised++;
			MoonBug.Log("dropped");
			Input.SetKey(KeyCode.RightAlt, true);
			Input.SetKey(KeyCode.Alpha0, true);
			StandIn.PlayFrame();
			Assert.Empty(GUI.drawn);
			Assert.Equal(0, lRaised);
			OpenConsole();
			Assert.Contains("Marker", Drawn("Button"));
			Assert.Empty(Logs());
		}
	}
}
