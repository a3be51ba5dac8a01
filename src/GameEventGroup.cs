/*
 * Holds an event's children and runs them in list order, passing each the same source. The
 * XmlElement attributes map "Group" and "Spawn" elements into children, so groups can nest.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Runs its child events in order.
/// </summary>
[System.Serializable]
public class GameEventGroup : GameEventBase
{
	[XmlElement("Group", typeof(GameEventGroup))]
	[XmlElement("Spawn", typeof(GE_Spawn))]
	public List<GameEventBase> children = new List<GameEventBase>();

	public override List<GameEventBase> GetChildrenEvents()
	{
		return children;
	}

	public override void Execute(SpawnObjectScriptBase source)
	{
		for (int i = 0; i < children.Count; ++i)
		{
			children[i].Execute(source);
		}
	}
}
