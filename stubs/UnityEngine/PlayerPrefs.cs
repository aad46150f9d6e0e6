// Stands in for the Unity engine: PlayerPrefs, kept in a plain text file of "key=value" lines
// whose path UNITY_PLAYERPREFS sets (default: .unity-playerprefs under the user's home).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private static Dictionary<string, int> values;

		private static string file
		{
			get
			{
				return Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS")
					?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".unity-playerprefs");
			}
		}

		/// <summary>
		/// Read on first use.
		/// </summary>
		private static Dictionary<string, int> prefs
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, int>();
					if (File.Exists(file))
					{
						foreach (string line in File.ReadAllLines(file))
						{
							int eq = line.LastIndexOf('=');
							if (eq > 0)
								values[line.Substring(0, eq)] = int.Parse(line.Substring(eq + 1));
						}
					}
				}
				return values;
			}
		}

		public static bool HasKey(string key) { return prefs.ContainsKey(key); }

		public static int GetInt(string key)
		{
			int value;
			return prefs.TryGetValue(key, out value) ? value : 0;
		}

		public static void SetInt(string key, int value) { prefs[key] = value; }

		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, int> kv in prefs)
			{
				lines.Add(kv.Key + "=" + kv.Value);
			}
			File.WriteAllLines(file, lines);
		}
	}
}
