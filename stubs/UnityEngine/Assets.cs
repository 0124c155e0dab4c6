// Stand-in for the Unity engine's assets and loading: Resources (an in-memory table that the host
// fills), asset bundles (a JSON file of the stand-in's own format), async operations, scenes,
// PlayerPrefs and the asset and component types the project's files use. No rendering.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Done the frame after it was started (the host plays frames with StandIn.PlayFrame).
	/// </summary>
	public class AsyncOperation
	{
		internal int m_StartFrame = Time.frameCount;

		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
		public virtual bool isDone { get { return Time.frameCount > m_StartFrame; } }
		public virtual float progress { get { return isDone ? 1f : 0f; } }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset { get { return m_Asset; } }
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

		/// <summary>
		/// Stand-in: the host puts the project's assets in the table under their Resources path
		/// (no extension). A GameObject added here becomes a prefab asset, outside the scene.
		/// </summary>
		public static void Add(string path, Object asset)
		{
			asset.MarkAsset();
			s_Assets[path] = asset;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object lAsset;
			if (s_Assets.TryGetValue(path, out lAsset) && lAsset != null && systemTypeInstance.IsInstanceOfType(lAsset))
			{
				if (!Object.s_Live.Contains(lAsset))
				{
					Object.s_Live.Add(lAsset);
				}
				return lAsset;
			}
			return null;
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			return new ResourceRequest { m_Asset = Load(path, type) };
		}

		/// <summary>
		/// The asset leaves memory: it is no longer listed, and a Resources asset is read again
		/// on its next Load.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
			Object.s_Live.Remove(assetToUnload);
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			if (type == null)
			{
				return new Object[0];
			}
			return Object.s_Live.Where(o => type.IsInstanceOfType(o)).ToArray();
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle m_Bundle;

		public AssetBundle assetBundle { get { return m_Bundle; } }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset { get { return m_Asset; } }
	}

	/// <summary>
	/// A stand-in bundle is a JSON file: {"assets":[{"path","type","name","data"}]}, data being the
	/// asset's JsonUtility text. AssetBundle.Write makes one.
	/// </summary>
	public sealed class AssetBundle : Object
	{
		internal static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();

		private class Entry
		{
			public string path { get; set; }
			public string type { get; set; }
			public string name { get; set; }
			public string data { get; set; }
		}

		private class Contents
		{
			public List<Entry> assets { get; set; }
		}

		private string m_File;
		private List<Entry> m_Entries;
		private readonly Dictionary<string, Object> m_LoadedAssets = new Dictionary<string, Object>();

		/// <summary>
		/// Stand-in: writes a bundle file holding the given assets under their asset paths.
		/// </summary>
		public static void Write(string path, IDictionary<string, Object> assets)
		{
			Contents lContents = new Contents
			{
				assets = assets.Select(a => new Entry { path = a.Key, type = a.Value.GetType().AssemblyQualifiedName, name = a.Value.name, data = JsonUtility.ToJson(a.Value) }).ToList()
			};
			File.WriteAllText(path, JsonSerializer.Serialize(lContents));
		}

		/// <summary>
		/// Null when the file is missing, or when that file is loaded already, as in Unity.
		/// </summary>
		public static AssetBundle LoadFromFile(string path)
		{
			string lFull = Path.GetFullPath(path);
			if (!File.Exists(lFull))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			if (s_Loaded.Any(b => b.m_File == lFull))
			{
				Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
				return null;
			}
			AssetBundle lBundle = new AssetBundle();
			lBundle.m_File = lFull;
			lBundle.name = Path.GetFileName(path);
			lBundle.m_Entries = JsonSerializer.Deserialize<Contents>(File.ReadAllText(lFull)).assets;
			lBundle.m_IsAsset = true;
			s_Loaded.Add(lBundle);
			return lBundle;
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			return new AssetBundleCreateRequest { m_Bundle = LoadFromFile(path) };
		}

		/// <summary>
		/// Matches the asset path or the asset's file name, ignoring case; null when absent or of
		/// another type. Each asset is made once and then shared.
		/// </summary>
		public Object LoadAsset(string name, Type type)
		{
			Entry lEntry = m_Entries.FirstOrDefault(e => string.Equals(e.path, name, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileNameWithoutExtension(e.path), name, StringComparison.OrdinalIgnoreCase));
			if (lEntry == null)
			{
				return null;
			}
			Object lAsset;
			if (!m_LoadedAssets.TryGetValue(lEntry.path, out lAsset) || lAsset == null)
			{
				lAsset = (Object)Activator.CreateInstance(Type.GetType(lEntry.type, true), true);
				JsonUtility.FromJsonOverwrite(lEntry.data, lAsset);
				lAsset.name = lEntry.name;
				lAsset.MarkAsset();
				m_LoadedAssets[lEntry.path] = lAsset;
			}
			else if (!s_Live.Contains(lAsset))
			{
				s_Live.Add(lAsset);
			}
			return type.IsInstanceOfType(lAsset) ? lAsset : null;
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			return new AssetBundleRequest { m_Asset = LoadAsset(name, type) };
		}

		/// <summary>
		/// Frees the file for loading again; with true, the assets made from it are destroyed too.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			s_Loaded.Remove(this);
			if (unloadAllLoadedObjects)
			{
				foreach (Object lAsset in m_LoadedAssets.Values)
				{
					DestroyImmediate(lAsset, true);
				}
			}
			m_LoadedAssets.Clear();
			DestroyImmediate(this, true);
		}
	}

	public static class PlayerPrefs
	{
		private static Dictionary<string, object> s_Prefs;

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		/// <summary>
		/// Read from the saved file on first use, as a new run of the player would.
		/// </summary>
		private static Dictionary<string, object> Prefs
		{
			get
			{
				if (s_Prefs == null)
				{
					s_Prefs = new Dictionary<string, object>();
					if (File.Exists(FilePath))
					{
						foreach (KeyValuePair<string, string[]> lPair in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)))
						{
							s_Prefs[lPair.Key] = lPair.Value[0] == "i" ? int.Parse(lPair.Value[1], CultureInfo.InvariantCulture) : lPair.Value[0] == "f" ? (object)float.Parse(lPair.Value[1], CultureInfo.InvariantCulture) : lPair.Value[1];
						}
					}
				}
				return s_Prefs;
			}
		}

		internal static void Clear()
		{
			s_Prefs = null;
		}

		public static void SetInt(string key, int value) { Prefs[key] = value; }
		public static void SetFloat(string key, float value) { Prefs[key] = value; }
		public static void SetString(string key, string value) { Prefs[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { object v; return Prefs.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { object v; return Prefs.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { object v; return Prefs.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { Prefs.Remove(key); }
		public static void DeleteAll() { Prefs.Clear(); }

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			Dictionary<string, string[]> lTyped = Prefs.ToDictionary(p => p.Key, p => new[] { p.Value is int ? "i" : p.Value is float ? "f" : "s", Convert.ToString(p.Value, CultureInfo.InvariantCulture) });
			File.WriteAllText(FilePath, JsonSerializer.Serialize(lTyped));
		}
	}

	public class TextAsset : Object
	{
		[SerializeField]
		private string m_Text;

		public TextAsset()
		{
		}

		public TextAsset(string text)
		{
			m_Text = text;
		}

		public string text { get { return m_Text; } }
	}

	public class Mesh : Object
	{
		public int[] triangles = new int[0];
	}

	public class AnimationClip : Object
	{
		public float length;
	}

	public class AudioClip : Object
	{
		public float length;
	}

	public class Texture : Object
	{
		public int width;
		public int height;
	}

	public class Texture2D : Texture
	{
	}

	public class RenderTexture : Texture
	{
	}

	public class Sprite : Object
	{
		public Rect rect;
	}

	public class Material : Object
	{
		public Texture mainTexture;
	}

	public class Shader : Object
	{
	}

	public class Font : Object
	{
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class MeshRenderer : Component
	{
		public Material material;
	}

	public class SkinnedMeshRenderer : Component
	{
		public Mesh sharedMesh;
	}

	public class MeshCollider : Component
	{
	}

	public class Animation : Behaviour
	{
		private Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();

		public AnimationClip clip;

		public void AddClip(AnimationClip clip, string newName)
		{
			m_Clips[newName] = clip;
		}

		public AnimationClip GetClip(string name)
		{
			AnimationClip lClip;
			return m_Clips.TryGetValue(name, out lClip) ? lClip : null;
		}

		internal override Object CloneObject()
		{
			Animation lCopy = (Animation)base.CloneObject();
			lCopy.m_Clips = new Dictionary<string, AnimationClip>(m_Clips);
			return lCopy;
		}
	}

	public class AudioSource : Behaviour
	{
	}

	public class Camera : Behaviour
	{
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public static class SceneManager
	{
		private static readonly List<string> s_Scenes = new List<string>();
		private static readonly List<SceneOperation> s_Pending = new List<SceneOperation>();

		private class SceneOperation : AsyncOperation
		{
			public string m_Name;
			public LoadSceneMode m_Mode;
			public bool m_Done;

			public override bool isDone { get { return m_Done; } }
			public override float progress { get { return m_Done ? 1f : Time.frameCount > m_StartFrame ? 0.9f : 0f; } }
		}

		public static int sceneCount { get { return Math.Max(1, s_Scenes.Count); } }

		/// <summary>
		/// Stand-in: the names of the scenes loaded, in load order.
		/// </summary>
		public static string[] loadedSceneNames { get { return s_Scenes.ToArray(); } }

		/// <summary>
		/// Loads up to 0.9 the next frame; activates a frame later once allowSceneActivation is true.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			SceneOperation lOperation = new SceneOperation { m_Name = sceneName, m_Mode = mode };
			s_Pending.Add(lOperation);
			return lOperation;
		}

		internal static void Tick()
		{
			foreach (SceneOperation lOperation in s_Pending.ToArray())
			{
				if (lOperation.progress >= 0.9f && lOperation.allowSceneActivation)
				{
					if (lOperation.m_Mode == LoadSceneMode.Single)
					{
						s_Scenes.Clear();
					}
					s_Scenes.Add(lOperation.m_Name);
					lOperation.m_Done = true;
					s_Pending.Remove(lOperation);
				}
			}
		}

		internal static void Clear()
		{
			s_Scenes.Clear();
			s_Pending.Clear();
		}
	}
}
