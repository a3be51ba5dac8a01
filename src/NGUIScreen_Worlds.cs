using UnityEngine;

/// <summary>
/// World list: one button per world of GameState.mAllGameTypes that is shown in the list, named
/// "world_&lt;file name&gt;" with its title in the "worldname" label. A locked world only says so.
/// </summary>
public class NGUIScreen_Worlds : NGUIScreen_Base
{
	public GameObject worldButtonPrefab;
	public NGUI_ListPopulator worldList;

	bool built = false;

	public override void OnEnable()
	{
		if (!built)
		{
			built = true;
			BuildWorldButtons();
		}

		base.OnEnable();
	}

	void BuildWorldButtons()
	{
		foreach (LocalWorldData world in Game().mAllGameTypes)
		{
			if (!world.showInList)
				continue;

			GameObject obj = NGUITools.AddChild(worldList.gameObject, worldButtonPrefab);
			obj.name = "world_" + world.localFile.name;
			obj.transform.Find("worldname").GetComponent<UILabel>().text = world.name;
			WorldInfo chosen = world;
			UIEventListener.Get(obj).onClick = delegate(GameObject go)
			{
				OnWorldClicked(chosen);
			};
			obj.SetActive(true);
		}

		worldList.GetComponent<UIGrid>().Reposition();
		worldList.SetupKeys();
	}

	void OnWorldClicked(WorldInfo world)
	{
		if (GameUtilities.WorldIsUnlocked(world))
		{
			Game().EnterGameMode(world, null, null);
		}
		else
		{
			NGUIManager.Instance().Dialog(world.name + " - " + StringManager.GetString("promptHdr_WorldLocked", true), StringManager.GetString("promptMsg_WorldLocked", true));
		}
	}

	public override GameObject GetDefaultSelectedButton()
	{
		if (worldList.transform.childCount > 0)
			return worldList.transform.GetChild(0).gameObject;

		return null;
	}
}
