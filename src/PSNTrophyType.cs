/*
 * Lists seven trophy categories, implicitly numbered 0 to 6 in order.
 */
using UnityEngine;

public enum PSNTrophyType
{
    Level,
    Score,
    Clouds,
    Apoc_Regions,
    World_Portals,
    Tris_In_Air,
    Perfect_Regions,

}
