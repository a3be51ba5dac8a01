/*
 * Data classes for world and spawn definitions written for XmlSerializer: most scalar fields
 * become attributes, lists and nested objects become elements, and [XmlIgnore] fields hold runtime
 * state that is set in memory rather than saved.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Xml;
using System.Xml.Serialization;

[System.Serializable]
public class WorldObj {
    // Placement info.
    [XmlAttribute("loc")]
	public int gridIdx;
	[XmlAttribute("class")]
    public int classIdx;

    // Toggle on/off for object type toggle actions.
    [XmlIgnore]
    public bool disabled;

    public WorldObj(int GridIndex, int ClassIdx) {
        gridIdx = GridIndex;
        classIdx = ClassIdx;
    }

    /// <summary>
    /// XmlSerializer needs this parameterless constructor to read objects back.
    /// </summary>
    public WorldObj() {
        gridIdx = 0;
        classIdx = 0;
    }
}

[System.Serializable]
public class ColorSerialized
{
    /// <summary>
    /// Channels are stored as 0..255 integers; ToColor divides by 255, so 128 becomes about 0.502,
    /// and nothing clamps out-of-range values.
    /// </summary>
    [XmlAttribute("r")]
    public int r = 0;
    [XmlAttribute("g")]
    public int g = 0;
    [XmlAttribute("b")]
    public int b = 0;
    [XmlAttribute("a")]
    public int a = 0;

    public ColorSerialized() { }

    public ColorSerialized(int R, int G, int B, int A) {
        r = R;
        g = G;
        b = B;
        a = A;
    }

    public Color ToColor() {
        return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
    }
}

[System.Serializable]
public class ChunkSpawnPattern {
    public List<WorldObj> spawnObjects = new List<WorldObj>();

	[XmlAttribute("mMinStage")]
	public int mMinStage = 0;
    [XmlAttribute("mMaxStage")]
    public int mMaxStage = -1;

    /// <summary>
    /// NonSerialized also keeps the field out of Unity and binary serialization.
    /// </summary>
    [XmlIgnore]
    [System.NonSerialized]
    public int[] mClassCounts;

	// What player progress causes it to have no chance of spawning anymore.
	// 0.0 means it happens once per stage, 1.0 means it can happen twice in a stage of example length 1000
	[XmlAttribute("StageFrequency")]
	public float mStageFrequency = 1.0f;
    
    [XmlAttribute("NextPattern")]
    public int mNextPatternUserInput = -1;

    /// <summary>
    /// The stored NextPattern value is one-based; the getter shifts it to zero-based, so 1 gives 0
    /// and the default -1 gives -2.
    /// </summary>
    public int nextPatternIdx
    {
        get { return this.mNextPatternUserInput - 1; }
    }

    // Track the locations & classes (via footprint and gridIdx) to prevent double-spawning
    // Offset by 64, because 64 is the world width, but may not always be the default
    public static int SPAWNPATTERN_WIDTH = 64;  // Should be 2x the size actually be spawned.
    /// <summary>
    /// 64 by 64 gives 4096 cells, and each pattern allocates its own footprint array of that size.
    /// </summary>
    public static int SPAWNPATTERN_COUNT = SPAWNPATTERN_WIDTH * SPAWNPATTERN_WIDTH;
    [XmlIgnore]
    [System.NonSerialized]
    public byte[] mSpawnFootprint = new byte[SPAWNPATTERN_COUNT];
}

[System.Serializable]
public class SpawnPatternCollection {
    public List<ChunkSpawnPattern> mPatterns;
}

[System.Serializable]
public class PlayerDefinition {
    
	[XmlAttribute("max_speed")]
	public float maxSpeed = 600;

    [XmlAttribute("acceleration")]
    public float acceleration = 75;

    [XmlAttribute("strafe_acceleration")]
    public float strafeAccel = 475;

    [XmlAttribute("strafe_max_speed")]
    public float maxStrafeSpeed = 400;

    [XmlAttribute("strafe_friction")]
    public float strafeBrakeFriction = 2;

	[XmlAttribute("player_scale")]
	public float playerScale = 1;

	[XmlAttribute("float_height")]
	public float floatHeight = 2;

	/// <summary>
	/// Default camera placement relative to the player, written as elements since they aren't
	/// marked as attributes.
	/// </summary>
	public Vector3Serialized cameraOffset = new Vector3Serialized(0.0f, 1.578553f, -7.832336f);
	public Vector3Serialized cameraRotation = new Vector3Serialized(1.644791f, 0, 0);
}

[System.Serializable]
public class GridPoint
{
    [XmlAttribute("row")]
    public int row;
    [XmlAttribute("col")]
    public int col;

    public GridPoint(int Row, int Col) {
        row = Row;
        col = Col;
    }

    /// <summary>
    /// XmlSerializer uses this constructor; both coordinates start at 0.
    /// </summary>
    public GridPoint() {
        row = 0;
        col = 0;
    }
}


[System.Serializable]
public class SpawnObjectChild {

    /// <summary>
    /// Child transform relative to its parent, defaulting to no offset, no rotation and unit scale.
    /// </summary>
    public Vector3Serialized localPosition = new Vector3Serialized();
    public Vector3Serialized localRotation = new Vector3Serialized();
	public Vector3Serialized localScale = new Vector3Serialized(1, 1, 1);

    // Event stuff
	[XmlAttribute("event_delay")]
	[System.ComponentModel.DefaultValue(0.0f)]
    public float eventDelay = 0.0f;

    // For ids, but it requires empty IDs...
    [XmlAttribute("id")]
    public string id = "empty";
	
    // Otherwise, this would be its own class that just holds an id and an array of SpawnObjectChild's
    [XmlIgnore]
    public SpawnObjectInfo childLink = null;
	
	[XmlIgnore]
	public GameObject localPrefabInstance = null;
}

[System.Serializable]
public class SpawnObjectInfo {
    
    [XmlIgnore]
    public GameObject prefab = null;

	[XmlAttribute("primitive_id")]
	public string primitiveID;
	
	public SpawnObjectSerializedInfo primitiveData;

    public MaterialRef material = new MaterialRef("default", null);
    
    /// <summary>
    /// As with event_delay, the attribute is omitted when false.
    /// </summary>
    [System.ComponentModel.DefaultValue(false)]
    [XmlAttribute("material_overrides_children")]
    public bool mMaterialOverrideChildren = false;

    /// <summary>
    /// These runtime flags are never written to XML.
    /// </summary>
    [XmlIgnore]
    public float complexity = 0;
    [XmlIgnore]
    public bool isDynamic = false;
    [XmlIgnore]
    public bool combineChildren = false;
    [XmlIgnore]
    public bool bFullyConstructed = false;
	[XmlIgnore]
    [System.NonSerialized]
	public bool bRequiresTransformReset = false;
	
	[XmlIgnore]
	[System.NonSerialized]
	public GameEventBase gameEvent = null;
	
	// References
    [XmlAttribute("id")]
    public string id = string.Empty;
    [XmlAttribute("name")]
    public string name;
    [XmlAttribute("no_collision")]
    public bool noCollision = false;

    [XmlAttribute("EventName")]
    public string GameEventName = string.Empty;
    
    public List<SpawnObjectChild> childrenSpawnInfos = new List<SpawnObjectChild>();

    // Transform info
    public Vector3Serialized offset = new Vector3Serialized();
    public Vector3Serialized rotation = new Vector3Serialized();
    public Vector3Serialized scale = new Vector3Serialized(1, 1, 1);

    /// <summary>
    /// Private, so XmlSerializer, which only handles public members, leaves it out.
    /// </summary>
    private Dictionary<string, object> configValues;
}
