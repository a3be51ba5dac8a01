using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// A world's material; it stays null when nothing provides it.
/// </summary>
[System.Serializable]
public class MaterialRef
{
	[XmlIgnore]
	public Material material;

	public MaterialRef()
	{
	}

	public MaterialRef(string matName, Material mat)
	{
		material = mat;
	}
}
