using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// A world's full definition as read from its file: look, sun, player tuning, object
/// definitions (indexed by class index), spawn patterns and game events.
/// </summary>
[System.Serializable]
public class WorldDefinition
{
	[XmlAttribute("name")]
	public string worldName;
	[XmlAttribute("author")]
	public string worldAuthor;

	[XmlAttribute("sun_begin_rotation")]
	public float sunBeginRotation = 60.0f;
	[XmlAttribute("sun_rotation_rate")]
	public float sunRotationRate = 0.3f;
	[XmlAttribute("sun_intensity")]
	public float sunLightDefaultIntensity = 1.0f;
	[XmlAttribute("ignore_shadows")]
	public bool ignoreShadows;
	[XmlAttribute("show_ground")]
	public bool showGround = true;
	[XmlAttribute("show_horizon")]
	public bool showHorizon = true;
	[XmlAttribute("spawn_clouds")]
	public bool spawnClouds;
	// 0 = computed from the speed, > 0 = blocks per region, < 0 = endless
	[XmlAttribute("stage_length")]
	public int stageLengthOverride;

	public ColorSerialized ambientLightColorDefault = new ColorSerialized(128, 128, 128, 255);
	public MaterialRef skyMaterial = new MaterialRef("default", null);
	public List<SkyColorMoment> skyColors = new List<SkyColorMoment>();
	public PlayerDefinition playerDef = new PlayerDefinition();
	public List<SpawnObjectInfo> ObjectDefinitions = new List<SpawnObjectInfo>();
	public SpawnPatternCollection patterns = new SpawnPatternCollection();
	public GameEvents gameEvents = new GameEvents();

	[XmlIgnore]
	public bool fullyLoaded;

	public int GetSpawnObjectIndex(string objectID)
	{
		for (int i = 0; i < ObjectDefinitions.Count; ++i)
		{
			if (ObjectDefinitions[i].id == objectID)
				return i;
		}
		return -1;
	}

	public void ResetSpawnObject(SpawnObjectScriptBase obj, SpawnObjectInfo info)
	{
		obj.myTransform.localScale = info.scale.ToVector();
	}

	// moves an object's scale into its box collider, leaving the transform unscaled
	public static void BakeObjectScale(GameObject obj)
	{
		Vector3 s = obj.transform.localScale;
		BoxCollider box = obj.GetComponent<BoxCollider>();
		if (box)
		{
			box.size = Vector3.Scale(box.size, s);
			box.center = Vector3.Scale(box.center, s);
		}
		obj.transform.localScale = Vector3.one;
	}

	public void Cleanup()
	{
		fullyLoaded = false;
		for (int i = 0; i < ObjectDefinitions.Count; ++i)
			ObjectDefinitions[i].prefab = null;
	}
}
