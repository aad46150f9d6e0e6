/*
 * Keeps the player's reached level and per-level crystal counts in PlayerPrefs and mirrors them in
 * two dictionaries. The static constructor loads the level (1 if none is stored) and the counts
 * for levels 1 through it. Setters write memory and PlayerPrefs and save at once, while getters
 * read only memory and return 0 for unknown levels.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public static class PlayerData
{
	public static int PlayerLevel {get;private set;}

	static PlayerData()
	{
		if(PlayerPrefs.HasKey("level"))
			PlayerLevel = PlayerPrefs.GetInt("level");
		else
			PlayerLevel = 1;

		collectedCrystals = new Dictionary<int,int>();
		totalCrystals = new Dictionary<int,int>();
		// Counts load only up to PlayerLevel, so a higher level has no entry until
		// SaveCrystalsForLevel stores one.
		for(int i=1; i<=PlayerLevel; i++) {
			if(PlayerPrefs.HasKey("level"+i+"_collected")) collectedCrystals[i] = PlayerPrefs.GetInt("level"+i+"_collected");
			else collectedCrystals[i] = 0;
			if(PlayerPrefs.HasKey("level"+i+"_total")) totalCrystals[i] = PlayerPrefs.GetInt("level"+i+"_total");
			else totalCrystals[i] = 0;
		}
	}
	
	public static void SetPlayerLevel(int toLevel)
	{
		PlayerLevel = toLevel;
		PlayerPrefs.SetInt("level", PlayerLevel);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Overwrites both counts unconditionally, even when the new collected value is lower than the
	/// stored one.
	/// </summary>
	public static void SaveCrystalsForLevel(int level, int collected, int ofTotal)
	{
		collectedCrystals[level] = collected;
		totalCrystals[level] = ofTotal;
		
		PlayerPrefs.SetInt("level"+level+"_collected", collected);
		PlayerPrefs.SetInt("level"+level+"_total", ofTotal);
		PlayerPrefs.Save();
	}
	
	public static int GetCollectedCrystalsForLevel(int level)
	{
		if(collectedCrystals.ContainsKey(level)) return collectedCrystals[level];
		return 0;
	}
	
	public static int GetTotalCrystalsForLevel(int level)
	{
		if(totalCrystals.ContainsKey(level)) return totalCrystals[level];
		return 0;
	}
	
	private static Dictionary<int,int> collectedCrystals;
	private static Dictionary<int,int> totalCrystals;
}
