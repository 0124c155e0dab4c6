/*
 * Forwards each call to Unity's static PlayerPrefs, so every instance shares one store. Read a
 * value back with the getter that pairs with its setter, because bool, long and double are stored
 * under another type.
 */
using System.Globalization;
using UnityEngine;

namespace SyteNix
{
	/// <summary>
	/// IPlayerPrefsAdaptor over Unity's PlayerPrefs, which hold only int, float and string: a bool
	/// is stored as 0 or 1, a long as its text and a double as a float.
	/// </summary>
	public class PlayerPrefsAdaptor : IPlayerPrefsAdaptor
	{
		public bool HasKey(string lKey) { return PlayerPrefs.HasKey(lKey); }
		public void DeleteKey(string lKey) { PlayerPrefs.DeleteKey(lKey); }
		public void DeleteAll() { PlayerPrefs.DeleteAll(); }
		public void Save() { PlayerPrefs.Save(); }

		public int GetInt(string lKey) { return PlayerPrefs.GetInt(lKey); }
		public float GetFloat(string lKey) { return PlayerPrefs.GetFloat(lKey); }
		/// <summary>
		/// Any non-zero int reads as true, and a missing key reads as false through GetInt's
		/// default of 0.
		/// </summary>
		public bool GetBool(string lKey) { return PlayerPrefs.GetInt(lKey) != 0; }
		public string GetString(string lKey) { return PlayerPrefs.GetString(lKey); }
		public string GetString(string lKey, string lDefault) { return PlayerPrefs.GetString(lKey, lDefault); }

		public long GetLong(string lKey)
		{
			long lValue;
			// A missing key, or text that is not a whole number such as "12x", gives 0.
			return long.TryParse(PlayerPrefs.GetString(lKey), NumberStyles.Integer, CultureInfo.InvariantCulture, out lValue) ? lValue : 0;
		}

		public void SetInt(string lKey, int lValue) { PlayerPrefs.SetInt(lKey, lValue); }
		public void SetFloat(string lKey, float lValue) { PlayerPrefs.SetFloat(lKey, lValue); }
		/// <summary>
		/// The value is rounded to float precision and is read back through GetFloat.
		/// </summary>
		public void SetDouble(string lKey, double lValue) { PlayerPrefs.SetFloat(lKey, (float)lValue); }
		public void SetBool(string lKey, bool lValue) { PlayerPrefs.SetInt(lKey, lValue ? 1 : 0); }
		/// <summary>
		/// Invariant culture writes the text in the form GetLong's parse expects, for example
		/// 5000000000, which no int pref could hold.
		/// </summary>
		public void SetLong(string lKey, long lValue) { PlayerPrefs.SetString(lKey, lValue.ToString(CultureInfo.InvariantCulture)); }
		public void SetString(string lKey, string lValue) { PlayerPrefs.SetString(lKey, lValue); }
	}
}
