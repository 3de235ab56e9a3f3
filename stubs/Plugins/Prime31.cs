// Stand-in for the Prime31 plugins: prefs kept in a file, and a Game Center that never signs in.
using System;
using System.Collections.Generic;
using System.IO;

// Stand-in for Prime31's P31Prefs: key/value prefs kept in a text file so progress survives a
// restart. One "key=value" per line, both escaped with Uri.EscapeDataString.
public static class P31Prefs
{
	// The prefs file, relative to the working directory unless rooted. Call Reload after a change.
	public static string path = "prefs.txt";

	static Dictionary<string, string> _prefs;

	// Drops the cached prefs so the next use reads the file again.
	public static void Reload()
	{
		_prefs = null;
	}

	public static bool HasKey(string key)
	{
		return Prefs.ContainsKey(key);
	}

	// 0 when the key is missing or does not hold a number.
	public static int getInt(string key)
	{
		string value;
		int result;
		if (Prefs.TryGetValue(key, out value) && int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out result))
			return result;
		return 0;
	}

	public static void setInt(string key, int value)
	{
		Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
	}

	public static void setString(string key, string value)
	{
		Set(key, value ?? "");
	}

	// Stored as 1 or 0, so getInt reads it back as a number.
	public static void setBool(string key, bool value)
	{
		Set(key, value ? "1" : "0");
	}

	static Dictionary<string, string> Prefs
	{
		get
		{
			if (_prefs == null)
				_prefs = Load();
			return _prefs;
		}
	}

	static Dictionary<string, string> Load()
	{
		var prefs = new Dictionary<string, string>();
		if (!File.Exists(path))
			return prefs;
		foreach (string line in File.ReadAllLines(path))
		{
			int eq = line.IndexOf('=');
			if (eq < 0)
				continue;
			prefs[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
		}
		return prefs;
	}

	// Rewrites the whole file, through a temporary file so a crash mid-write keeps the old one.
	static void Set(string key, string value)
	{
		Prefs[key] = value;
		var lines = new List<string>();
		foreach (KeyValuePair<string, string> pair in _prefs)
			lines.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value));
		string temp = path + ".tmp";
		File.WriteAllLines(temp, lines);
		File.Move(temp, path, true);
	}
}

// Stand-in for Prime31's GameCenterBinding: a sign-in that never happens.
public static class GameCenterBinding
{
	public static bool isPlayerAuthenticated()
	{
		return false;
	}

	// Never called: the game reports only while authenticated, which this stand-in never is.
	public static void reportAchievement(string id, float percent)
	{
	}

	public static string playerAlias()
	{
		return Environment.UserName;
	}
}

// Stand-in for Prime31's GameCenterManager: only the sign-in event the game listens to.
public static class GameCenterManager
{
	// Never raised, because the stand-in never signs in.
#pragma warning disable 67
	public static event Action playerAuthenticated;
#pragma warning restore 67
}
