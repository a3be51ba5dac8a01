/*
 * Finds an event by name with a depth-first search from the root group. Children are pushed in
 * reverse so they pop in list order. The first name match is returned, or null when none matches.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A world's game-event tree.
/// </summary>
[System.Serializable]
public class GameEvents
{
	public GameEventGroup rootGroup = new GameEventGroup();

	public GameEventBase FindEvent(string eventName)
	{
		Stack<GameEventBase> toSearch = new Stack<GameEventBase>();
		toSearch.Push(rootGroup);
		while (toSearch.Count > 0)
		{
			GameEventBase ev = toSearch.Pop();
			if (ev.name == eventName)
				return ev;
			List<GameEventBase> children = ev.GetChildrenEvents();
			if (children != null)
			{
				for (int i = children.Count - 1; i >= 0; --i)
					toSearch.Push(children[i]);
			}
		}
		return null;
	}
}
