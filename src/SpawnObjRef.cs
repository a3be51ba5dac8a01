using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// Refers to an object definition of the world by its id.
/// </summary>
[System.Serializable]
public class SpawnObjRef
{
	[XmlAttribute("id")]
	public string objectID = string.Empty;
}
