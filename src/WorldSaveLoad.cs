using UnityEngine;
using System.IO;
using System.Xml.Serialization;

/// <summary>
/// Reads world files (&lt;folder&gt;/&lt;name&gt;.xml) and readies their definitions for play: object
/// definitions get their prefab from the spawn template of the same id.
/// </summary>
public static class WorldSaveLoad
{
	public static WorldSaveData LoadFromFile(string fileName, bool fromCache, string folder, bool headerOnly)
	{
		string path = Path.Combine(folder, fileName + ".xml");
		if (!File.Exists(path))
		{
			Debug.LogError("Couldn't find world file: " + path);
			return null;
		}
		using (FileStream stream = File.OpenRead(path))
		{
			return (WorldSaveData)new XmlSerializer(typeof(WorldSaveData)).Deserialize(stream);
		}
	}

	public static void PostLoadWorldDef(WorldDefinition def, bool forEditor)
	{
		Transform templates = GameState.Instance().spawnTemplateObjRoot;
		for (int i = 0; i < def.ObjectDefinitions.Count; ++i)
		{
			SpawnObjectInfo info = def.ObjectDefinitions[i];
			Transform t = templates.FindChild(info.id);
			if (!t)
			{
				Debug.LogWarning("No spawn template for object id: " + info.id);
				continue;
			}
			// the instances copy the class index and scale from their template
			t.localScale = info.scale.ToVector();
			SpawnObjectScriptBase script = t.GetComponent<SpawnObjectScriptBase>();
			script.classIdx = i;
			script.SetupSpawnable();
			info.prefab = t.gameObject;
			info.isDynamic = script.IsDynamic();
			info.complexity = script.complexity;
			if (info.GameEventName != string.Empty)
				info.gameEvent = def.gameEvents.FindEvent(info.GameEventName);
		}
		SpawnPatternUtils.CalculatePatternMetadata(def.patterns, def);
		def.fullyLoaded = true;
	}

	// the scene holds no objects of its own here, so the definition is readied as a loaded file
	public static WorldDefinition PostLoadWorldScene(WorldDefinition def)
	{
		PostLoadWorldDef(def, false);
		return def;
	}
}
