using UnityEngine;

/// <summary>
/// Assets that game events refer to.
/// </summary>
public class GameEventAssetLibrary : MonoBehaviour
{
}
