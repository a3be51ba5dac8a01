using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// Sky and sunset colours at one sun angle (degrees); a world keeps these sorted by angle.
/// </summary>
[System.Serializable]
public class SkyColorMoment
{
	[XmlAttribute("time")]
	public float mTime;
	public ColorSerialized mSkyColor = new ColorSerialized();
	public ColorSerialized mSunsetColor = new ColorSerialized();
}
