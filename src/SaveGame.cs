/*
 * Keeps the game's save data as one static string-to-object dictionary, with a registry of typed
 * keys, defaults and merge rules built by Init. Data enters only through Load, or through
 * LoadKeysFromPlayerPrefs after the dictionary has been cleared. Callers read and write it with
 * the typed Get/Set and SerializeItem helpers. Save runs a coroutine that writes locally and, if
 * that works, to the cloud. MergeSaveDataDictionary reconciles a local and a remote copy key by
 * key, then re-pairs values that must stay consistent with each other.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic; // needed to use KeyValuePair<TKey,TValue>

public class SaveGame : MonoBehaviour
{
	//the save version is a number that increases any time new data is added to the save file.
	private static int globalSaveVersion = 8;
	public static bool isNewVersion;
	private static bool initialized = false;		//has the save game been initialized
	public static bool saveVersionWasReset = false;
	public static float upgradedFromVersionString = 0f;
	public static bool forceLoadDefaults = false;

	/// <summary>
	/// Load replaces this reference with the caller's dictionary, so later Set calls change that
	/// same dictionary object.
	/// </summary>
	protected static Dictionary<string, object> saveData = new Dictionary<string,object>();
	/// <summary>
	/// Filled once by Init and read by loading, merging, resetting and fresh-save code; keys not
	/// listed here are dropped by a merge and never reset.
	/// </summary>
	protected static List<SaveKeySignature> allSaveKeys = new List<SaveKeySignature>();

	public static Dictionary<string, object> LocalSaveData()
	{
		return saveData;
	}

	public static List<SaveKeySignature> ReadOnlySaveKeys
	{
		get { return allSaveKeys; }
	}

	// build a list of all key value pairs that get saved
	public static void Init()
	{
		// The flag makes repeated calls harmless; without it the registry would get duplicate
		// entries. Init must run before any method that walks allSaveKeys, or they see an empty
		// list.
		if( initialized == false )
		{
			initialized = true;
			allSaveKeys.Add( new SaveKeySignature() { key = SaveKeys.LocalHighscore, type = SaveKeyType.Long, updateType = SaveUpdateType.Greater } );
			allSaveKeys.Add( new SaveKeySignature() { key = SaveKeys.DeathTipIndex, updateType = SaveUpdateType.Greater } );
			allSaveKeys.Add( new SaveKeySignature() { key = SaveKeys.saveFileVersion, defaultVal = globalSaveVersion, updateType = SaveUpdateType.Greater } );
			allSaveKeys.Add( new SaveKeySignature() { key = SaveKeys.gameVersion, type = SaveKeyType.String, defaultVal = GameState.VersionString, updateType = SaveUpdateType.Greater } );
			allSaveKeys.Add( new SaveKeySignature() { key = SaveKeys.showedEditorHelp } );
			allSaveKeys.Add( new SaveKeySignature() { key = SaveKeys.option_MusicVolume, defaultVal = 100 } );
			allSaveKeys.Add( new SaveKeySignature() { key = SaveKeys.option_SFXVolume, defaultVal = 100 } );
			allSaveKeys.Add( new SaveKeySignature() { key = SaveKeys.disableCloudSave, defaultVal = 0 } );
			// The stats logic appends its own keys, including the objective, level and XP keys
			// that the merge fixups index directly.
			GameState.Instance().mStatsLogic.RegisterSaveKeys(allSaveKeys);
		}
	}

	// this is the ONLY way to load values into the save system!
	public static void Load( Dictionary<string, object> keyValues )
	{
		if( keyValues == null )
		{
			Debug.LogError( "SaveGame.Load passed null keyValues!" );
			return;
		}
		Debug.Log( "SaveGame.Load" );
		// Missing keys are not filled here; the getters fall back to their defaults for them.
		saveData = keyValues;
		// A blob with no version key reads as the current version and so is kept rather than
		// reset.
		int loadedSaveVersion = GetInt(SaveKeys.saveFileVersion, globalSaveVersion);

		if( loadedSaveVersion != globalSaveVersion )
		{
			// overwrote an old version with default values
			ResetKeys();
			saveVersionWasReset = true;
		}
		SetInt(SaveKeys.saveFileVersion, globalSaveVersion);

		string gameVersionString = GameState.VersionString;
		string loadedGameVersionString = GetString(SaveKeys.gameVersion, gameVersionString );
		// A missing key reads as the current version and skips this block. Loading "1.0" while
		// running "1.1" stores "1.1" and sets isNewVersion. An empty stored string is overwritten
		// without setting the flag.
		if (loadedGameVersionString != gameVersionString)
		{
			SetString(SaveKeys.gameVersion, gameVersionString);
			if (loadedGameVersionString != null && loadedGameVersionString.Length > 0)
			{
				isNewVersion = true;
			}
		}
		// Uses Unity's object-to-bool check, so the message is only sent while the GameState
		// object exists.
		if( GameState.Instance() )
			GameState.Instance().SendMessage("SettingsLoaded");
	}

	private static void LoadIntPlayerPref( string key, int defaultVal )
	{
		// Dictionary.Add throws on a key that is already present, so these loaders need saveData
		// to be empty of the registered keys first.
		saveData.Add( key, PlayerPrefs.GetInt( key, defaultVal ) );
	}

	private static void LoadFloatPlayerPref( string key, float defaultVal )
	{
		saveData.Add( key, PlayerPrefs.GetFloat( key, defaultVal ) );
	}

	private static void LoadStringPlayerPref( string key, string defaultVal )
	{
		saveData.Add( key, PlayerPrefs.GetString( key, defaultVal ) );
	}

	private static void LoadLongPlayerPref( string key, long defaultVal )
	{
		// shorthand for getting longs from PlayerPrefs
		long val = defaultVal;

		// PlayerPrefs cannot save longs, so save them as strings.
		string stringVal = PlayerPrefs.GetString( key, string.Empty );

		// parse the string if we got one, otherwise try as if it is an int.
		if( stringVal.Length > 0 )
		{
			val = long.Parse( stringVal );
		}
		else
		{
			// Falls back to an int stored under the same key; the default is narrowed to int for
			// that call.
			val = PlayerPrefs.GetInt( key, (int)defaultVal );
		}

		saveData.Add( key, val );
	}

	public static void LoadKeysFromPlayerPrefs()
	{
		// pay attention to the SaveKeyType of the key that is being loaded -- PlayerPrefs method depends on this.
		for( int sIdx = 0; sIdx < allSaveKeys.Count; sIdx++ )
		{
			SaveKeySignature pair = allSaveKeys[sIdx];
			// The boxed defaultVal must be exactly the key's type, because unboxing casts do not
			// convert; a null default becomes zero, and for strings stays null.
			switch( pair.type )
			{
			case SaveKeyType.Int:
				LoadIntPlayerPref(pair.key, ( pair.defaultVal != null ? (int)pair.defaultVal : 0 ) );
				break;

			case SaveKeyType.Long:
				LoadLongPlayerPref(pair.key, ( pair.defaultVal != null ? (long)pair.defaultVal : 0 ) );
				break;

			case SaveKeyType.String:
				LoadStringPlayerPref(pair.key, (string)pair.defaultVal );
				break;

			case SaveKeyType.Float:
				LoadFloatPlayerPref(pair.key, ( pair.defaultVal != null ? (float)pair.defaultVal : 0f ) );
				break;
			}
		}
	}

	[System.Serializable]
	public class SaveKeyValue
	{
		[SerializeField]
		public string Key;

		[SerializeField]
		public object Value;
	};

	public static Dictionary<string, object> KeyListToDictionary( SaveKeyValue[] keyValues )
	{
		if( keyValues == null )
		{
			Debug.Log( "KeyListToDictionary passed null array!" );
			return null;
		}
		
		// Null entries are skipped, and on a duplicate key the first value is kept and later ones
		// are only logged.
		Dictionary<string, object> dict = new Dictionary<string, object>(keyValues.Length);
		for( int i = 0; i < keyValues.Length; i++ )
		{
			SaveKeyValue pair = keyValues[i];
			if( pair == null )
			{
				Debug.Log( "KeyListToDictionary passed array with null entry at index " + i );
				continue;
			}
			if( dict.ContainsKey( pair.Key ) == false )
			{
				dict.Add( pair.Key, pair.Value );
			}
			else
			{
				Debug.LogWarning("KeyListToDictionary passed list with a duplicate entry! index " + i + " value: " + pair.Key );
			}
		}

		return dict;
	}
	public static SaveKeyValue[] DictionaryToKeyList( Dictionary<string, object> dict )
	{
		// Entries come out in the dictionary's enumeration order.
		SaveKeyValue[] array = new SaveKeyValue[ dict.Count ];
		int i = 0;
		foreach( KeyValuePair<string, object> pair in dict )
		{
			array[i] = new SaveKeyValue() { Key = pair.Key, Value = pair.Value };
			i++;
		}

		return array;
	}

	public static Dictionary<string, object> MergeSaveDataDictionary( Dictionary<string, object> local, Dictionary<string, object> remote )
	{
		// When only one side exists it is returned as is, without filtering to the registered
		// keys.
		if( local == null && remote == null )
		{
			Debug.LogError( "Both save data blobs are NULL");
			return null;
		}

		if( local == null )
		{
			Debug.Log( "First save data blob is NULL");
			return remote;
		}

		if( remote == null )
		{
			Debug.Log( "Second save data blob is NULL");
			return local;
		}
		
		int numKeys = allSaveKeys.Count;
		Debug.Log("Merging save data. Local keys: " + local.Count + " - Remote keys: " + remote.Count + "default keys: " + numKeys );
		
		Dictionary<string, object> result = new Dictionary<string, object>(numKeys);
		
		for( int i = 0; i < numKeys; i++ )
		{
			SaveKeySignature key = allSaveKeys[i];
			string keyName = key.key;
			
			// if a key was added or deleted, some saves won't have it. handle this scenario with default values in allSaveKeys[i].defaultVal
			object localVal = null;
			// TryGetValue leaves the value null when the key is absent, so a missing key and a
			// stored null are treated the same.
			local.TryGetValue( keyName, out localVal );
			
			object remoteVal = null;
			remote.TryGetValue( keyName, out remoteVal );
			
			// The default applies only when both sides lack the key. When only one side has it,
			// that value wins whatever the update rule says.
			object resVal = key.defaultVal;
			
			if( localVal == null && remoteVal == null )
			{
				Debug.Log( "Save game merge - didn't find key in local or remote: " + keyName + " assuming default value.");
			}
			else if( localVal == null )
			{
				// use remote - local is missing a key
				resVal = remoteVal;
			}
			else if( remoteVal == null )
			{
				// use local - remote is missing a key
				resVal = localVal;
			}
			else
			{
				// With both values present: Greater keeps the larger value (local highscore 500
				// against remote 800 gives 800), Lesser the smaller, Always takes remote, and
				// Never or any other rule keeps local. Ties keep local. Both values must be boxed
				// as the key's declared type or the casts throw.
				switch( key.updateType )
				{
				case SaveUpdateType.Never:
				default:
					// no update - always keep local value
					resVal = localVal;
					break;
					
				case SaveUpdateType.Lesser:
					if( key.type == SaveKeyType.Int )
					{
						resVal = ( ((int)remoteVal) < ((int)localVal) ) ? remoteVal : localVal;
					}
					else if( key.type == SaveKeyType.Float )
					{
						resVal = ( ((float)remoteVal) < ((float)localVal) ) ? remoteVal : localVal;
					}
					else if( key.type == SaveKeyType.Long )
					{
						resVal = ( ((long)remoteVal) < ((long)localVal) ) ? remoteVal : localVal;
					}
					else // strings compare by text
					{
						// String ordering is by text, not by number, so "1.10" sorts before "1.9".
						resVal = ( ((string)remoteVal).CompareTo((string)localVal) < 0 ) ? remoteVal : localVal;
					}
					break;
						
				case SaveUpdateType.Greater:
					if( key.type == SaveKeyType.Int )
					{
						resVal = ( ((int)remoteVal) > ((int)localVal) ) ? remoteVal : localVal;
					}
					else if( key.type == SaveKeyType.Float )
					{
						resVal = ( ((float)remoteVal) > ((float)localVal) ) ? remoteVal : localVal;
					}
					else if( key.type == SaveKeyType.Long )
					{
						resVal = ( ((long)remoteVal) > ((long)localVal) ) ? remoteVal : localVal;
					}
					else // strings compare by text
					{
						resVal = ( ((string)remoteVal).CompareTo((string)localVal) > 0 ) ? remoteVal : localVal;
					}
					break;
					
				case SaveUpdateType.Always:
					// always remote
					resVal = remoteVal;
					break;
				}
			}
			
			// A key with no value on either side and a null default is left out of the result.
			if( resVal != null )
			{
				result.Add( keyName, resVal );
			}
		}

		// Progress must stay with the objective it belongs to. When the two sides hold different
		// objectives in a slot, progress is copied from whichever side's slot value survived the
		// merge, instead of being merged on its own. All three slot keys must exist in the result
		// and in both inputs.
		int numObj = 3;
		for( int i = 0; i < numObj; i++ )
		{
			string keyProg = PlayerStats.STATNAME_OBJECTIVE_PROGRESS + i;
			string keySlot = PlayerStats.STATNAME_OBJECTIVE_SLOT + i;
			
			int valSlot = (int)result[keySlot];
			int localSlot = (int)local[keySlot];
			int remoteSlot = (int)remote[keySlot];
			if( localSlot != remoteSlot )
			{
				if ( valSlot == remoteSlot )
				{
					result[keyProg] = remote[keyProg];
					Debug.Log ("merge, using remote objective progress for objective " + i );
				}
				else // use local
				{
					result[keyProg] = local[keyProg];
					Debug.Log ("merge, using local objective progress for objective " + i );
				}
			}
		}

		string keyLevel = PlayerStats.STATNAME_LEVEL;
		string keyXpToNextLevel = PlayerStats.STATNAME_XP_TO_NEXT_LEVEL;
		int localLevel = (int)local[keyLevel];
		int remoteLevel = (int)remote[keyLevel];
		int localXpToNextLevel = (int)local[keyXpToNextLevel];
		int remoteXpToNextLevel = (int)remote[keyXpToNextLevel];

		// When the remote side is further along, its XP-to-next-level replaces the merged value so
		// it matches the remote level; otherwise the per-key merge result stands.
		if( remoteLevel > localLevel )
		{
			result[keyXpToNextLevel] = remoteXpToNextLevel;
		}

		return result;
	}

	public static void OnLoadFail()
	{
		Debug.LogError("Load Failed!");
	}

	public static void OnSaveFail()
	{
		Debug.LogError("Save Failed!");
	}

	public static void ResetSaveFile()
	{
		ResetKeys();
		Debug.Log("Reset Save File");
	}

	public static void SetInt(string key, int val)
	{
		// The indexer adds or overwrites, so setters never throw on an existing key.
		saveData[key] = val;
	}
	
	public static int GetInt(string key, int defaultVal)
	{
		if (saveData.ContainsKey( key ))
		{
			// The stored object must be a boxed int; any other stored type makes the unboxing cast
			// throw.
			return (int)saveData[key];
		}
		return defaultVal;
	}

	public static void SetString(string key, string val)
	{
		saveData[ key ] = val;
	}
	
	public static string GetString(string key, string defaultVal)
	{
		if (saveData.ContainsKey(key))
		{
			return (string)saveData[key];
		}
		return defaultVal;
	}

	public static void SetLong(string key, long val)
	{
		saveData[ key ] = val;
	}

	public static void SetFloat(string key, float val)
	{
		saveData[ key ] = val;
	}

	public static long GetLong(string key, long defaultVal)
	{
		if (saveData.ContainsKey(key))
		{
			object val = saveData[key];
			// Besides a boxed long, accepts a string that parses as one, which is how long values
			// are kept in PlayerPrefs. Any other type logs an error and returns -1, not the
			// default.
			if( typeof(long) != val.GetType() )
			{
				long parsedVal;
				if( typeof(string) == val.GetType() && long.TryParse( (string)val, out parsedVal ))
				{
					return parsedVal;
				}
				Debug.LogError( "Error: Wrong type in GetLong() for key " + key + " Actual Type: " + val.GetType().ToString() );
				return -1;
			}
			return (long)saveData[key];
		}

		// A missing key is logged as an error but still falls back to the caller's default.
		Debug.LogError("missing key: " + key);
		return defaultVal;
	}
	
	public static SaveKeyValue[] GetFreshSaveData() //save file
	{
		// One entry per registered key, in registry order, each holding that key's default.
		SaveKeyValue[] kvp = new SaveKeyValue[ allSaveKeys.Count ];
		for( int i = 0; i < allSaveKeys.Count; i++ )
		{
			kvp[i] = new SaveKeyValue() { Key = allSaveKeys[i].key, Value = allSaveKeys[i].GetDefault() };
		}

		return kvp;
	}

	// saves locally, then optionally to the cloud
	public static IEnumerator SaveInternal( bool force, bool saveOnline, bool forceLocalSaveFileForOnline )
	{
		// A forced save clears the broken flag, so it is the only way past the lockout below.
		if( force ) { saveGameBroken = false; }

		// states lockout next calls to save:
		if( saveGameBroken )
		{
			Debug.Log("skipping save because of corrupted save file...");
			yield break;
		}

		if( Platform.IsInitialized() )
		{
			// try local save first
			bool saveSucceeded = false;
			// Waits for the platform's local save; the flag is set only if that call invokes its
			// success callback.
			yield return GameState.Instance().StartCoroutine( Platform.DoSaveLocal( saveData, () => {
				saveSucceeded = true;
			}));
			if( saveSucceeded ) { GameState.Instance().SendMessage("SettingsSaved"); }

			// if successful, try cloud save
			if( saveSucceeded && saveOnline )
			{
				yield return GameState.Instance().StartCoroutine( Platform.DoSaveOnline( saveData, forceLocalSaveFileForOnline, () => {
					if( Debug.isDebugBuild ) { Debug.Log("Online save done"); }
				}, (string failReason) => {
					Debug.Log("Online saved failed. Reason: " + failReason );
				}));
			}
		}
		else
		{
			Debug.Log("Couldn't save because platform isn't initialized!.");
		}
		
		// Checked after the whole attempt, so the error dialog appears whenever the flag is set by
		// the end.
		if( saveGameBroken )
		{
			NGUIManager.Instance().Dialog( 
				StringManager.GetString("promptHdr_Error", true), 
				"We are very sorry, we had trouble saving your game to disk! Please report this bug to Cylelin with a log file to help track down the cause!" );
		}
	}

	public static void Save( bool force = false, bool saveOnline = false, bool forceLocalVersionForOnline = false )
	{
		// Returns at once; the save runs later as a coroutine on the GameState object, so the data
		// can change before it is written.
		GameState.Instance().StartCoroutine( SaveInternal(force, saveOnline, forceLocalVersionForOnline ) );
	}

	public static bool saveGameBroken = false;

	// don't show save imported message if there are parsing errors
	public static bool previousSaveImportedMessage = false;

	public static bool needsReset = false;

	public static void ResetAll()
	{
		// Deletes every PlayerPrefs entry, not only the registered keys, then resets stats; the
		// in-memory saveData is left as it is.
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		
		GameState.Instance().mStatsLogic.ResetAllStats( GameState.Instance().mStats );
	}

	public static void ResetKeys()
	{
		// Clears first because Add throws on keys that are already present.
		saveData.Clear();
		for( int i = 0; i < allSaveKeys.Count; i++ )
		{
			saveData.Add( allSaveKeys[i].key, allSaveKeys[i].GetDefault() );
		}
	}

	public static bool SerializeItem( ref int val, string key, bool save, int defaultVal )
	{
		// One method covers both directions: saving copies val into saveData, loading writes into
		// val. With forceLoadDefaults set, stored values are ignored. The result is true on every
		// path.
		if( save )
		{
			SaveGame.SetInt( key, val );
			return true;
		}
		else if( forceLoadDefaults )
		{
			val = defaultVal;
			return true;
		}
		else
		{
			val = SaveGame.GetInt( key, defaultVal );
		}

		return true;
	}

	public static bool SerializeItem( ref long val, string key, bool save, long defaultVal )
	{
		if( save )
		{
			SaveGame.SetLong( key, val );
			return true;
		}
		else if( forceLoadDefaults )
		{
			val = defaultVal;
			return true;
		}
		else
		{
			val = SaveGame.GetLong( key, defaultVal );
		}
		return true;
	}

	public static void BeginStreamXMLSerialize()
	{
		// Empties the dictionary so the PlayerPrefs loaders, which use Add, can refill it.
		saveData.Clear();
	}
}
