/*
 * Keeps the registered level packs and the player's progress, and persists one SaveGame as a
 * binary file under Application.persistentDataPath. A single GameManager survives scene loads. Its
 * Awake registers the packs first and then loads or creates the save, so pack ids already exist
 * when a new save unlocks the first level. Progress lives in SaveGame.levelData, keyed by
 * GetFullLevelName: query methods read it, and each Save* method updates it and writes the whole
 * save to disk at once. Level completions also go to PlayGamesSaveGame, and MergeSaveGames
 * combines two saves, keeping the best result for each level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// Identifies one level by pack id and its number within the pack. It is stored in SaveGame and
/// returned by GetNext, where packId can also be "the_end".
/// </summary>
[Serializable]
public struct LevelInfo : IEquatable<LevelInfo>
{
	public string packId;
	public int levelNr;

	/// <summary>
	/// Two infos are equal only when both the pack id string and the level number match.
	/// </summary>
	public bool Equals(LevelInfo other)
	{
		return packId == other.packId && levelNr == other.levelNr;
	}
}

/// <summary>
/// The whole persisted state, written as one object by BinaryFormatter, so every field type must
/// stay serializable. Renaming or retyping a field can make existing files fail to load, and
/// LoadOrCreate then falls back to a fresh save.
/// </summary>
[Serializable]
public class SaveGame
{
	/// <summary>
	/// Keys have the form "packId_levelNr", for example "ori_3", and are built by
	/// GetFullLevelName.
	/// </summary>
	public Dictionary<string, LevelCompletion> levelData;
	public bool mute;
	public bool noAds;
	/// <summary>
	/// Set by SaveLevelStarted and returned by GetLastLevelPlayed.
	/// </summary>
	public LevelInfo lastLevelStarted;
	public string lastSceneOpened;
	/// <summary>
	/// Set to 1 for new saves; nothing in GameManager reads it.
	/// </summary>
	public int version;
	/// <summary>
	/// Stamped with UtcNow on every Save; MergeSaveGames uses it to pick whose mute setting and
	/// timestamp win.
	/// </summary>
	public System.DateTime lastModified;
	public GooglePlayLoginStatus gpgsLoginStatus;

}

public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Maps pack id to pack and is filled once in init. GetPackIds enumerates its keys, and the
	/// index-based navigation in GetNext, GetPackIndex and GetLevelAvailability follows that
	/// enumeration order.
	/// </summary>
	private Dictionary<string, LevelPackBase> levelpacks;
	private SaveGame save;
	/// <summary>
	/// Held only in memory, never persisted: every SaveLevelCompletion call overwrites it, and
	/// GetLastLevelCompleted returns it.
	/// </summary>
	private LevelInfo lastLevelCompleted;
	private bool lastLevelCompletedFirstTime;

	public static GameManager Instance { get; private set; }

	/// <summary>
	/// The first GameManager becomes Instance, survives scene loads and initializes once. Any later
	/// copy, for example from reloading a scene that contains one, destroys its own GameObject.
	/// </summary>
	private void Awake()
	{
		if(Instance == null)
		{
			Instance = this;
			DontDestroyOnLoad (gameObject);
			init ();
		}
		else if(Instance != this)
		{
			Destroy(gameObject);
		}
	}

	private void init()
	{
		levelpacks = new Dictionary<string, LevelPackBase>();
		addLevelPack (new OriginalPack());
		addLevelPack (new SecondPack());
		addLevelPack (new TriPack());
		addLevelPack (new FourthPack());
		// Must come after the packs are added, because CreateNewSaveGame unlocks level 0 of the
		// first pack id.
		save = LoadOrCreate ();
		lastLevelCompletedFirstTime = false;
	}

	/// <summary>
	/// A pack whose id is null or empty is dropped, and for a repeated id the first registered pack
	/// is kept.
	/// </summary>
	private void addLevelPack(LevelPackBase lvlPack)
	{
		string id = PackIds.GetIdFromLevelPack(lvlPack);
		if(!string.IsNullOrEmpty(id) && !levelpacks.ContainsKey(id))
		{
			levelpacks.Add (id, lvlPack);
		}
	}

	/// <summary>
	/// An unknown pack id falls back to the first pack, and the number wraps modulo the pack size:
	/// level 35 in a 32-level pack returns level 3.
	/// </summary>
	public LevelBase GetLevel(string packId, int levelNr)
	{		
		string pId = levelpacks.ContainsKey(packId) ? packId : GetPackIds().First();
		int nrOfLevels = levelpacks[pId].Levels.Count;
		return levelpacks[pId].Levels[levelNr % nrOfLevels];
	}

	/// <summary>
	/// Returns the step count for a Gold result; SaveLevelCompletion awards Gold when steps are at
	/// most this value.
	/// </summary>
	public int GetStepsForLevel(string packId, int levelNr)
	{
		return GetLevel (packId, levelNr).Gold;
	}

	public LevelAvailability GetLevelAvailability(string packId, int levelNr)
	{
		LevelAvailability levelAvailability = LevelAvailability.Unavailable;
		string fullName = GetFullLevelName (packId, levelNr);

		// A stored entry decides directly: Gold stays Gold, Silver becomes Completed, and
		// NotCompleted or Skipped become Available.
		if(save.levelData.ContainsKey(fullName))
		{
			LevelCompletion levelComplete = save.levelData [fullName];
			switch (levelComplete) 
			{
			case LevelCompletion.Gold:
				levelAvailability = LevelAvailability.Gold;
				break;
			case LevelCompletion.Silver:
				levelAvailability = LevelAvailability.Completed;
				break;
			case LevelCompletion.NotCompleted:
			case LevelCompletion.Skipped:
				levelAvailability = LevelAvailability.Available;
				break;
			default: 
				levelAvailability = LevelAvailability.Unavailable;
				break;
			}
		}
		else
		{
			// With no entry, a level unlocks only if its predecessor is Silver, Gold or Skipped.
			// The predecessor of level n is n-1 in the same pack; for level 0 it is level 31 of
			// the pack one index earlier, with the index clamped to 0. Example: level 0 of the
			// pack at index 2 checks "<pack at index 1>_31".
			List<string> packIds = GetPackIds ();
			int packIdPos = packIds.IndexOf (packId);
			int prevIndex = levelNr == 0 ? packIdPos - 1: packIdPos;
			prevIndex = prevIndex < 0 ? 0 : prevIndex;
			int prevLevelNr = levelNr == 0 ? 31 : levelNr - 1;
			string prevPackId = packIds [prevIndex];
			string prevFullName = GetFullLevelName (prevPackId, prevLevelNr);
			if(save.levelData.ContainsKey(prevFullName))
			{
				if(save.levelData [prevFullName] == LevelCompletion.Silver || save.levelData [prevFullName] == LevelCompletion.Gold || save.levelData[prevFullName] == LevelCompletion.Skipped)
					levelAvailability = LevelAvailability.Available;
			}
		}

		// Pack "tst" is always reported available, whatever the saved progress.
		if (packId == "tst")
			levelAvailability = LevelAvailability.Available;

		return levelAvailability;
	}

	/// <summary>
	/// NeverPlayed means the level has no entry; SaveLevelStarted writes NotCompleted for a level
	/// as soon as it starts.
	/// </summary>
	public LevelCompletion GetLevelCompletion(string packId, int levelNr)
	{
		LevelCompletion levelComplete = LevelCompletion.NeverPlayed;
		string fullName = GetFullLevelName (packId, levelNr);

		if(save.levelData.ContainsKey(fullName))
		{
			levelComplete = save.levelData [fullName];
		}

		return levelComplete;
	}

	public void SaveLevelSkipped(string packId, int levelNr)
	{
		// Passing int.MaxValue as steps makes the Gold test fail, and SaveLevelCompletion then
		// overrides the result to Skipped.
		SaveLevelCompletion (packId, levelNr, int.MaxValue, true);
	}

	public void SaveLevelCompleted(string packId, int levelNr, int steps)
	{
		SaveLevelCompletion (packId, levelNr, steps, false);
	}

	private void SaveLevelCompletion(string packId, int levelNr, int steps, bool skipped)
	{
		string fullName = GetFullLevelName (packId, levelNr);
		// Example: with Gold 12, 12 steps gives Gold and 13 gives Silver.
		LevelCompletion levelCompletion = steps <= GetLevel (packId, levelNr).Gold ? LevelCompletion.Gold : LevelCompletion.Silver;
		if(skipped) {
			levelCompletion = LevelCompletion.Skipped;
		}
		LevelCompletion existingLevelCompletion = LevelCompletion.NeverPlayed;

		if(save.levelData.ContainsKey(fullName))
		{
			existingLevelCompletion = save.levelData[fullName];
			// An existing result is never downgraded: the greater of the old and new value, in
			// LevelCompletion's declared order, is kept.
			save.levelData[fullName] = (levelCompletion > existingLevelCompletion) ? levelCompletion : existingLevelCompletion;
		}
		else
		{
			save.levelData.Add(fullName, levelCompletion);
		}

		lastLevelCompleted.packId = packId;
		lastLevelCompleted.levelNr = levelNr;
		// True only if the stored value was NotCompleted, that is, the level was started through
		// SaveLevelStarted and never finished or skipped before. A level with no entry at all does
		// not count as first time.
		lastLevelCompletedFirstTime = (existingLevelCompletion == LevelCompletion.NotCompleted);

		// Track analytics if level completed first time
		if(lastLevelCompletedFirstTime) {
			string type = skipped?"skipped":"solved";
			Dictionary<string,object> eventData = new Dictionary<string, object>();
			eventData.Add("type",type);
			// Example: solving level 3 of pack "p" for the first time sends event "lvl.done.p_3"
			// with type "solved".
			Analytics.CustomEvent("lvl.done."+GetFullLevelName(packId,levelNr), eventData);
		}

		// Unlike the other setters, a completion is also handed to PlayGamesSaveGame after the
		// local write.
		Save (save);
		PlayGamesSaveGame.Instance.Save (save);
	}

	public void SaveLevelStarted(string packId, int levelNr)
	{
		string fullName = GetFullLevelName (packId, levelNr);
		// Adds NotCompleted only for a level with no entry, so replaying a finished level keeps
		// its result.
		if(!save.levelData.ContainsKey(fullName))
		{
			save.levelData.Add(fullName, LevelCompletion.NotCompleted);
		}
		save.lastLevelStarted = new LevelInfo { packId = packId, levelNr = levelNr };
		Save (save);
	}

	public void SaveMute(bool mute)
	{
		save.mute = mute;
		Save (save);
	}

	public bool GetMute()
	{
		return save.mute;
	}

	/// <summary>
	/// A one-way flag: only ClearSaveGame resets it, and MergeSaveGames keeps it if either save has
	/// it.
	/// </summary>
	public void SaveNoAds()
	{
		save.noAds = true;
		Save (save);
	}

	public bool GetNoAds()
	{
		return save.noAds;
	}

	public void SaveSceneOpened(string sceneName)
	{
		save.lastSceneOpened = sceneName;
		Save (save);
	}

	public string GetLastSceneOpened()
	{
		return save.lastSceneOpened;
	}

	public LevelInfo GetLastLevelPlayed()
	{
		return save.lastLevelStarted;
	}

	/// <summary>
	/// Builds a new list from the keys on each call, so callers cannot change the registry through
	/// it.
	/// </summary>
	public List<string> GetPackIds()
	{
		return new List<string>(levelpacks.Keys);
	}

	public int GetPackIndex(string packId)
	{
		List<string> packIds = GetPackIds ();
		return packIds.IndexOf (packId);
	}

	public int GetNumberOfPacks()
	{
		return levelpacks.Count;
	}

	/// <summary>
	/// For example ("p", 3) gives "p_3". This string is the levelData key and also part of the
	/// analytics event name.
	/// </summary>
	public string GetFullLevelName(string packId, int levelNr)
	{
		return packId + "_" + levelNr;
	}

	/// <summary>
	/// Packs are taken to hold levels 0 to 31, and an unknown pack counts as the first. Example:
	/// (first pack, 5) gives (first pack, 6); (first pack, 31) gives (second pack, 0); level 31 of
	/// the last pack gives pack "the_end", level 0.
	/// </summary>
	public LevelInfo GetNext(string packId, int levelNr)
	{
		int lastLevelNr = 31;
		List<string> packIds = GetPackIds ();
		int packIndex = packIds.IndexOf(packId);
		packIndex = (packIndex == -1) ? 0 : packIndex;
		int levelIndex = (levelNr < lastLevelNr) ? levelNr + 1 : 0;
		int nextPackIndex = (levelIndex == 0) ? packIndex + 1 : packIndex;

		string nextPackId = (nextPackIndex >= packIds.Count) ? "the_end" : packIds[nextPackIndex];

		return new LevelInfo { packId = nextPackId, levelNr = levelIndex };
	}

	public LevelInfo GetLastLevelCompleted()
	{
		return this.lastLevelCompleted;
	}

	public bool GetLastLevelCompletedFirstTime()
	{
		return this.lastLevelCompletedFirstTime;
	}

	public System.DateTime GetLastModified()
	{
		return save.lastModified;
	}

	public GooglePlayLoginStatus GetGooglePlayLoginStatus()
	{
		return save.gpgsLoginStatus;
	}

	public void SaveGooglePlayLoginStatus(GooglePlayLoginStatus status)
	{
		save.gpgsLoginStatus = status;
		Save (save);
	}

	/**
	 * Serialize and save the given object to a file called ducksave.dat
	 * 
	 * @param save the object to save  
	 */
	public void Save(SaveGame save)
	{
		// A null save is ignored. lastModified is stamped before writing, and File.Create replaces
		// the previous file.
		if(save != null)
		{
			save.lastModified = System.DateTime.UtcNow;
			FileStream file = null;
			try
			{
				string filepath = Path.Combine(Application.persistentDataPath, "ducksave.dat");
				file = File.Create(filepath);
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(file, save); //Opening a file and serialising using the binary formatter
			}
			catch(Exception e)
			{
				// Failures are only logged and not rethrown, so the caller continues with the
				// in-memory save unchanged.
				Debug.Log(e.Message);
			}
			finally
			{
				if(file != null)
				{
					file.Flush();
					file.Close();
				}
			}
		}
	}

	/**
	 * Load the data from the file ducksave.dat and deserialize it to a SaveGame
	 * If no such file can be found or if any other error occures return a new game save object
     * 
	 * @return the saved or a new game save  
	 */
	public SaveGame LoadOrCreate()
	{
		SaveGame newSave = null;
		String filepath = Path.Combine(Application.persistentDataPath, "ducksave.dat");

		// A missing file, unreadable data or a failed cast all leave newSave null, and a fresh
		// default save is built instead.
		if(File.Exists(filepath))
		{
			FileStream file = null;
			try
			{
				file = File.Open(filepath, FileMode.Open);
				BinaryFormatter bf = new BinaryFormatter();
				newSave = (SaveGame)bf.Deserialize(file);

			}
			catch(Exception e)
			{
				Debug.Log(e.Message);
			}
			finally
			{
				if(file != null)
				{
					file.Close();
				}
			}

		}

		if(newSave == null)
		{
			newSave = CreateNewSaveGame();
		}

		return newSave;
	}

	/// <summary>
	/// A new save unlocks only level 0 of the first pack; every other level becomes available
	/// through GetLevelAvailability's predecessor rule.
	/// </summary>
	private SaveGame CreateNewSaveGame()
	{
		SaveGame newSave = new SaveGame ();

		Dictionary<string, LevelCompletion> levelInfo = new Dictionary<string, LevelCompletion> ();
		string firstPack = GetPackIds ().FirstOrDefault ();
		levelInfo.Add (GetFullLevelName (firstPack, 0), LevelCompletion.NotCompleted);
		newSave.levelData = levelInfo;

		newSave.noAds = false;
		newSave.mute = false;
		newSave.version = 1;
		newSave.lastModified = System.DateTime.UtcNow;
		newSave.gpgsLoginStatus = GooglePlayLoginStatus.NeverTried;

		return newSave;
	}

	/// <summary>
	/// Replaces progress with fresh defaults and overwrites the local file only; PlayGamesSaveGame
	/// is not called.
	/// </summary>
	public void ClearSaveGame()
	{
		save = CreateNewSaveGame ();
		Save (save);
	}

	/**
	 * If one of the saves is null a new save will be returned.
	 */
	public SaveGame MergeSaveGames(SaveGame save1, SaveGame save2)
	{
		// Both inputs are left unchanged. Version comes from the new default save; gpgsLoginStatus,
		// lastLevelStarted and lastSceneOpened are kept from save1, the local save when merging with it.
		SaveGame newSave = CreateNewSaveGame ();

		if (save1 != null && save2 != null) 
		{
			// When the timestamps are equal, save2 counts as the most recent.
			SaveGame mostRecentSave = (save1.lastModified > save2.lastModified) ? save1 : save2;
			newSave.mute = mostRecentSave.mute;
			newSave.lastModified = mostRecentSave.lastModified;
			newSave.noAds = save1.noAds || save2.noAds;
			newSave.gpgsLoginStatus = save1.gpgsLoginStatus;
			newSave.lastLevelStarted = save1.lastLevelStarted;
			newSave.lastSceneOpened = save1.lastSceneOpened;

			// Starts from a copy of save1's dictionary, so neither input is changed. Levels only
			// in save2 are added, and for shared levels the greater LevelCompletion value wins.
			Dictionary<string, LevelCompletion> mergedLevelData = new Dictionary<string, LevelCompletion>(save1.levelData);
			foreach(KeyValuePair<string, LevelCompletion> pair in save2.levelData) 
			{
				string levelName = pair.Key;
				if(mergedLevelData.ContainsKey(levelName)) 
				{
					// Save highest level completion
					if(pair.Value > mergedLevelData[levelName]) {
						mergedLevelData[levelName] = pair.Value;
					}
				}
				else {
					mergedLevelData.Add(pair.Key, pair.Value);
				}
			}
			newSave.levelData = mergedLevelData;
		}
		return newSave;
	}

	public void MergeWithLocalAndSave(SaveGame otherSave)
	{
		// Does nothing unless both saves exist; the merged result is written locally but not sent
		// to PlayGamesSaveGame.
		if (save != null && otherSave != null) {
			save = MergeSaveGames (save, otherSave);
			Save (save);
		}
	}

	/// <summary>
	/// Writes the save to the Unity console; the save and its levelData must not be null.
	/// </summary>
	public void LogSavegame(SaveGame save)
	{
		Debug.Log ("Logging savegame");
		Debug.Log ("Last modified: " + save.lastModified);
		Debug.Log ("Has bought no ads: " + save.noAds);
		Debug.Log ("Mute: " + save.mute);

		Debug.Log ("LevelData:");
		foreach(KeyValuePair<string,LevelCompletion> pair in save.levelData)
		{
			Debug.Log (pair.Key + " : " + pair.Value.ToString());
		}
		Debug.Log ("------------------------------");
	}

}
