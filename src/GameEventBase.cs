using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// A node of a world's game-event tree; found by name and run with the object that fired it.
/// </summary>
[System.Serializable]
public class GameEventBase
{
	[XmlAttribute("name")]
	public string name = string.Empty;

	public virtual List<GameEventBase> GetChildrenEvents()
	{
		return null;
	}

	public virtual void Execute(SpawnObjectScriptBase source)
	{
	}
}
