// Stand-in for the Unity engine's player loop, time, application values, logging and attributes.
// StandIn is the stand-in's own host interface: the host (a test or the example) plays frames
// through it, as the engine would.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class StandIn
	{
		/// <summary>
		/// Plays one frame: advances Time, then Start (once), Update, coroutines, LateUpdate and
		/// OnGUI on every active behaviour, then destroys what was given to Destroy.
		/// </summary>
		public static void PlayFrame(float lDeltaTime = 1f / 60f)
		{
			Application.isPlaying = true;
			Time.frameCount++;
			Time.unscaledDeltaTime = lDeltaTime;
			Time.deltaTime = lDeltaTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.timeSinceLevelLoad += Time.deltaTime;
			Time.s_PlayedTime += lDeltaTime;
			SceneManager.Tick();

			foreach (MonoBehaviour lBehaviour in ActiveBehaviours())
			{
				if (!lBehaviour.m_Started)
				{
					lBehaviour.m_Started = true;
					lBehaviour.CallMessage("Start");
				}
			}
			Call("Update");
			foreach (MonoBehaviour lBehaviour in ActiveBehaviours())
			{
				lBehaviour.StepCoroutines();
			}
			Call("LateUpdate");
			GUI.BeginFrame();
			Call("OnGUI");
			Input.EndFrame();

			while (Object.s_PendingDestroy.Count > 0)
			{
				Object lObject = Object.s_PendingDestroy[0];
				Object.s_PendingDestroy.RemoveAt(0);
				Object.DestroyImmediate(lObject);
			}
		}

		public static void PlayFrames(int lCount, float lDeltaTime = 1f / 60f)
		{
			for (int i = 0; i < lCount; i++)
			{
				PlayFrame(lDeltaTime);
			}
		}

		private static IEnumerable<MonoBehaviour> ActiveBehaviours()
		{
			return Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled && b.m_Awoken).ToArray();
		}

		private static void Call(string lMessage)
		{
			foreach (MonoBehaviour lBehaviour in ActiveBehaviours())
			{
				if (lBehaviour)
				{
					lBehaviour.CallMessage(lMessage);
				}
			}
		}

		/// <summary>
		/// Starts over as a fresh process would: no objects, assets, prefs, bundles, input or time.
		/// </summary>
		public static void Reset()
		{
			foreach (Object lObject in Object.s_Live.ToArray())
			{
				lObject.m_Destroyed = true;
			}
			Object.s_Live.Clear();
			Object.s_PendingDestroy.Clear();
			Resources.s_Assets.Clear();
			AssetBundle.s_Loaded.Clear();
			SceneManager.Clear();
			PlayerPrefs.Clear();
			Input.Clear();
			GUI.Clear();
			Application.Clear();
			Time.frameCount = 0;
			Time.time = Time.deltaTime = Time.unscaledDeltaTime = Time.s_PlayedTime = Time.timeSinceLevelLoad = 0f;
			Time.s_Clock.Restart();
			Time.timeScale = 1f;
		}
	}

	public static class Time
	{
		public static int frameCount { get; internal set; }
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		internal static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();
		internal static float s_PlayedTime;

		/// <summary>
		/// Real time since the stand-in started, plus the time the frames played added.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds + s_PlayedTime; } }
		public static float timeSinceLevelLoad { get; internal set; }
		public static float timeScale { get; set; } = 1f;
	}

	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		WSAPlayerARM = 20
	}

	public enum SystemLanguage
	{
		English = 10
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		/// <summary>
		/// True once the host plays frames (StandIn.PlayFrame).
		/// </summary>
		public static bool isPlaying { get; internal set; }
		/// <summary>
		/// Stand-in: the host may set these to play another platform or the editor.
		/// </summary>
		public static bool isEditor { get; set; }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static string persistentDataPath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "UnityStandIn");
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static string version { get; set; } = "1.0";
		public static string unityVersion { get { return "stand-in"; } }
		public static int targetFrameRate { get; set; } = -1;
		public static int streamedBytes { get { return 0; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static bool genuine { get { return true; } }
		public static bool runInBackground { get; set; }

		/// <summary>
		/// Stand-in: opening a URL is printed and remembered here.
		/// </summary>
		public static string lastOpenedURL { get; private set; }

		public static void OpenURL(string url)
		{
			lastOpenedURL = url;
			Console.WriteLine("OpenURL: " + url);
		}

		internal static void RaiseLog(string lCondition, string lStackTrace, LogType lType)
		{
			LogCallback lHandlers = logMessageReceived;
			if (lHandlers != null)
			{
				lHandlers(lCondition, lStackTrace, lType);
			}
		}

		internal static void Clear()
		{
			logMessageReceived = null;
			isPlaying = false;
			isEditor = false;
			platform = RuntimePlatform.LinuxPlayer;
			lastOpenedURL = null;
			targetFrameRate = -1;
		}
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public interface ILogHandler
	{
		void LogFormat(LogType logType, Object context, string format, params object[] args);
		void LogException(Exception exception, Object context);
	}

	public class Logger : ILogHandler
	{
		public void LogFormat(LogType logType, Object context, string format, params object[] args)
		{
			Debug.Write(args == null || args.Length == 0 ? format : string.Format(format, args), logType);
		}

		public void LogException(Exception exception, Object context)
		{
			Debug.Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace);
		}
	}

	public static class Debug
	{
		public static readonly Logger unityLogger = new Logger();

		/// <summary>
		/// Prints the message and raises Application.logMessageReceived with the stack trace.
		/// </summary>
		internal static void Write(string lMessage, LogType lType, string lStackTrace = null)
		{
			if (lStackTrace == null)
			{
				lStackTrace = new System.Diagnostics.StackTrace(2, false).ToString();
			}
			Console.WriteLine(lType + ": " + lMessage);
			Application.RaiseLog(lMessage, lStackTrace, lType);
		}

		public static void Log(object message)
		{
			Write(message == null ? "Null" : message.ToString(), LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Write(message == null ? "Null" : message.ToString(), LogType.Warning);
		}

		public static void LogError(object message)
		{
			Write(message == null ? "Null" : message.ToString(), LogType.Error);
		}

		public static void LogException(Exception exception)
		{
			unityLogger.LogException(exception, null);
		}
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;

		public HeaderAttribute(string header)
		{
			this.header = header;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute
	{
		public string oldName { get; private set; }

		public FormerlySerializedAsAttribute(string oldName)
		{
			this.oldName = oldName;
		}
	}
}

namespace UnityEngine.Events
{
	/// <summary>
	/// Only a serializable base here: no caller adds listeners or invokes one.
	/// </summary>
	[Serializable]
	public class UnityEvent<T0>
	{
	}
}

namespace UnityEngine.Profiling
{
	/// <summary>
	/// Answers from this process's own figures: managed memory in use, and its working set.
	/// </summary>
	public static class Profiler
	{
		public static long GetTotalAllocatedMemoryLong()
		{
			return GC.GetTotalMemory(false);
		}

		public static long GetTotalReservedMemoryLong()
		{
			return System.Diagnostics.Process.GetCurrentProcess().WorkingSet64;
		}
	}
}
