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
			return GUI.drawn.Where(r => r.kind == lKind).Select(r => r.text).ToArray();
		}

		private static string[] Logs()
		{
			return Drawn("TextArea").Where(t => !t.Contains("   at ")).Select(t => t.Substring(t.IndexOf(" ~ ") + 3)).ToArray();
		}

		private static void OpenConsole()
		{
			MoonBug.Show();
			Click("Console");
		}

		[Fact]
		public void M1_M3_LogsFillTheConsoleWhichPausesClearsMarksMailsAndFilters()
		{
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
			Assert.Matches(@"^\d+\.\d\d ~ careful$", Drawn("TextArea")[0]);

			Click("Stack");
			Assert.Contains(Drawn("TextArea"), t => t.Contains("   at "));
			Click("Pause");
			MoonBug.Log("paused");
			Click("UnPause");
			Click("Clear");
			MoonBug.Log("[Net] again");
			Click("Marker");
			// Tagged pages stay hidden until the Filter tab shows them.
			Assert.Equal(new[] { ">>>   MARKER 0   <<<" }, Logs());

			Click("E-Mail");
			Assert.StartsWith("mailto:?subject=&body=Version+%3D+1.0", Application.lastOpenedURL);
			Assert.Contains(WWW.EscapeURL("<Log>[Net] again"), Application.lastOpenedURL);
			Application.isEditor = true;
			Click("E-Mail Filter");
			Assert.Contains("<Marker>>>>   MARKER 0   <<<", GUIUtility.systemCopyBuffer);

			// Filter: no Log entries, and the Net page off.
			MoonBug.LogWarning("[Net] warned");
			Click("Filter");
			Assert.Contains("Logs: 3/4 ", Drawn("Label"));
			Assert.Contains("Net", Drawn("Toggle Off"));
			Click("Net", "Log");
			Assert.Contains("Net", Drawn("Toggle On"));
			Click("Console");
			Assert.Equal(new[] { ">>>   MARKER 0   <<<", "[Net] warned" }, Logs());
		}

		[Fact]
		public void M2_MenuOpensByKeysOrTouchesMinimisesScalesAndSetsQuality()
		{
			Place();
			Assert.Empty(GUI.drawn);
			Input.SetKey(KeyCode.RightAlt, true);
			Input.SetKey(KeyCode.Alpha0, true);
			StandIn.PlayFrame();
			Assert.Equal(new[] { "Console", "Application", "Hierarchy", "System", "Objects", "Profiler", "-2", "-1", "0", "+1", "+2" }, Drawn("Button").Skip(2).ToArray());
			GUI.Slide(0, 30f);
			Click("+1");
			Assert.Equal(30, Application.targetFrameRate);
			StandIn.PlayFrame();
			Assert.Equal(1280f / 600f, GUI.matrix.m_Scale.x);
			Click("^");
			Assert.Equal(new[] { "257" }, Drawn("Window"));
			Click("v");
			Assert.Equal(new[] { "512" }, Drawn("Window"));
			Click("Quality");
			Click("Low");
			Assert.Equal(1, QualitySettings.GetQualityLevel());
			Click("X");
			Assert.Empty(GUI.drawn);

			Input.SetKey(KeyCode.RightAlt, false);
			Application.platform = RuntimePlatform.Android;
			Input.SetTouches(new Vector2(5f, 300f), new Vector2(1275f, 300f), new Vector2(600f, 10f));
			StandIn.PlayFrame();
			Assert.Contains("Console", Drawn("Button"));
		}

		[Fact]
		public void M4_To_M8_ScreensShowTheApplicationSceneSystemObjectsAndProfiler()
		{
			Place();
			MoonBug.ApplicationData(0, "Build 42");
			GameObject lWorld = new GameObject("World");
			new GameObject("Tree").transform.parent = lWorld.transform;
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
			Click("World");
			Assert.Contains("Tree", Drawn("Toggle Off"));
			Assert.Contains("  localPos (0.000, 0.000, 0.000)", Drawn("Label"));
			Click("World");
			Assert.False(lWorld.activeSelf);
			Click("Refresh");
			Assert.DoesNotContain("World", Drawn("Toggle Off"));

			Click("X", "System");
			StandIn.PlayFrame();
			Assert.Contains("Unity Version : stand-in", Drawn("Label"));
			Click("OS");
			Assert.Contains("Device Name : " + Environment.MachineName, Drawn("Label"));
			Click("Device");
			Assert.Contains("Display : 1280 x 720", Drawn("Label"));

			Click("X", "Objects");
			StandIn.PlayFrame();
			Click("Type:AnimationClip (0)");
			Click("Mesh (2)");
			Assert.Equal(new[] { "rock - 6", "bush - 3" }, Drawn("Label"));
			Click("Sort");
			Assert.Equal(new[] { "bush - 3", "rock - 6" }, Drawn("Label"));

			Click("X", "Record");
			StandIn.PlayFrames(3);
			Click("Profiler");
			StandIn.PlayFrame();
			Assert.Contains("Delta Time = 0.0167 ---- FPS = 60.0", Drawn("Label"));
			Click("Render");
			Assert.Contains(Drawn("Label"), t => t.StartsWith("Max Render Time = "));
		}

		[Fact]
		public void M9_HelpersShowFpsTimersTextTimeControlsAndTakeScreenshots()
		{
			Place();
			MoonBug.ShowFPS();
			StandIn.PlayFrames(62);
			Assert.Equal(new[] { "60.0", "60.0", "60.0", "60.0" }, Drawn("Label"));

			MoonBug.Show();
			StandIn.PlayFrame();
			Click("Helper");
			Click("Time Controls", "Game Time", "Mouse Position", "Code Timers", "Custom Text", "Screenshot");
			Click("Helpers");
			MoonBug.StartTimer(0);
			StandIn.PlayFrame();
			MoonBug.EndTimer(0);
			MoonBug.CustomText(1, "hello");
			Input.mousePosition = new Vector3(100f, 20f, 0f);
			Click("II");
			Assert.Equal(0f, Time.timeScale);
			Click("x4");
			Assert.Equal(2f, Time.timeScale);
			Assert.Contains("T0:16.666", string.Join("|", Drawn("Label")));
			Assert.Contains("C1:hello", Drawn("Label"));
			Assert.Contains("0100", Drawn("Label"));

			Click("Take x2");
			StandIn.PlayFrames(2);
			byte[] lPng = File.ReadAllBytes(ScreenCapture.lastCapturePath);
			Assert.Equal(new byte[] { 137, 80, 78, 71 }, lPng.Take(4).ToArray());
			Assert.Equal(2560, (lPng[18] << 8) | lPng[19]);
			StandIn.PlayFrame();
			Assert.Contains("Take x2", Drawn("Button"));
		}

		[Fact]
		public void M10_UserTabCallsFunctionsTogglesAndVariables()
		{
			Place();
			List<string> lCalls = new List<string>();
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
			Assert.Equal(new[] { "reset", "reset", "god True", "speed 3" }, lCalls);
			Assert.Equal(1000000, lReset);
			MoonBug.RemoveFunction(lReset);
			MoonBug.RemoveAllToggles();
			Click("Function");
			Assert.Contains("NO CUSTOM FUNCTIONS", Drawn("Label"));
		}

		[Fact]
		public void M11_AnErrorOpensTheExceptionPopupAndHaltThrows()
		{
			Place();
			MoonBug.ExceptionPopup(true);
			Debug.Log("fine");
			StandIn.PlayFrame();
			Assert.Empty(GUI.drawn);
			Debug.LogError("it broke");
			StandIn.PlayFrame();
			Assert.Contains("it broke", Drawn("Label"));
			Click("X");
			Assert.Empty(GUI.drawn);
			MoonBug.ExceptionPopup(true, true);
			Assert.Throws<Exception>(() => MoonBug.LogException(new Exception("halt")));
		}

		[Fact]
		public void M12_EditorHelpersDrawWhereTheEditorAsks()
		{
			Place();
			MoonBug.Log("line");
			MoonBug.EditorDrawHelper();
			Assert.Contains("x8", Drawn("Button"));
			Assert.True(MoonBug.EditorScreenshot());
			Assert.Contains("Take x4", Drawn("Button"));
			Assert.True(MoonBug.EditorUserMenu(200f));
			Assert.Contains("NO CUSTOM FUNCTIONS", Drawn("Label"));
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
			Place("{\"m_State\":0}");
			Input.SetKey(KeyCode.RightAlt, true);
			Input.SetKey(KeyCode.Alpha0, true);
			StandIn.PlayFrame();
			Assert.Empty(GUI.drawn);
			MoonBug.State(MoonBug.eBehaviors.On);
			MoonBug.State(MoonBug.eBehaviors.Off);
			Input.SetKey(KeyCode.Alpha0, false);
			Input.SetKey(KeyCode.Alpha0, true);
			MoonBug.Log("kept");
			StandIn.PlayFrame();
			Click("Console");
			StandIn.PlayFrame();
			Assert.Equal(new[] { "kept" }, Logs());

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
		}
	}
}
