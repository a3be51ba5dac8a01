/*
 * Keeps x, y and z as XML attributes; ToVector gives a Unity Vector3.
 */
using UnityEngine;
using System.Xml.Serialization;

[System.Serializable]
public class Vector3Serialized
{
	[XmlAttribute("x")]
	public float x;
	[XmlAttribute("y")]
	public float y;
	[XmlAttribute("z")]
	public float z;

	/// <summary>
	/// XmlSerializer needs this parameterless constructor to create instances when reading.
	/// </summary>
	public Vector3Serialized()
	{
	}

	public Vector3Serialized(float X, float Y, float Z)
	{
		x = X;
		y = Y;
		z = Z;
	}

	public Vector3 ToVector()
	{
		return new Vector3(x, y, z);
	}
}
