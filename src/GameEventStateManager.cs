/*
 * Shared instance made by Init and pointed at a world by Reset; both must run before ExecuteEvent.
 * ExecuteEvent finds the named event in that world's tree and runs it with the source, doing
 * nothing for unknown names. ExecuteEventsForSpawnObject runs the spawn entry's own event at once.
 */
using UnityEngine;

/// <summary>
/// Runs the game events of the world being played.
/// </summary>
public class GameEventStateManager
{
	private static GameEventStateManager mInstance;
	private WorldDefinition mWorld;

	public static void Init()
	{
		mInstance = new GameEventStateManager();
	}

	public static GameEventStateManager Instance()
	{
		return mInstance;
	}

	public void Reset(WorldDefinition def)
	{
		mWorld = def;
	}

	public void ExecuteEvent(string eventName, SpawnObjectScriptBase source, int targetIdx, bool fromEditor)
	{
		GameEventBase ev = mWorld.gameEvents.FindEvent(eventName);
		if (ev != null)
			ev.Execute(source);
	}

	public void ExecuteEventsForSpawnObject(SpawnObjectScriptBase obj, SpawnObjectInfo info, float delay)
	{
		if (info.gameEvent != null)
			info.gameEvent.Execute(obj);
	}
}
