namespace SyteNix
{
	/// <summary>
	/// The player prefs store that UserBase reads and writes, so a game or a test can hand in its
	/// own.
	/// </summary>
	public interface IPlayerPrefsAdaptor
	{
		bool HasKey(string lKey);
		void DeleteKey(string lKey);
		void DeleteAll();
		void Save();

		int GetInt(string lKey);
		float GetFloat(string lKey);
		bool GetBool(string lKey);
		long GetLong(string lKey);
		string GetString(string lKey);
		string GetString(string lKey, string lDefault);

		void SetInt(string lKey, int lValue);
		void SetFloat(string lKey, float lValue);
		void SetDouble(string lKey, double lValue);
		void SetBool(string lKey, bool lValue);
		void SetLong(string lKey, long lValue);
		void SetString(string lKey, string lValue);
	}
}
