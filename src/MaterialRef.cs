using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// A material named in a world file; material stays null when nothing provides it.
/// </summary>
[System.Serializable]
public class MaterialRef
{
	[XmlAttribute("name")]
	public string name;
	[XmlIgnore]
	public Material material;

	public MaterialRef()
	{
	}

	public MaterialRef(string matName, Material mat)
	{
		name = matName;
		material = mat;
	}
}
