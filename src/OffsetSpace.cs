/*
 * Chooses whether an offset is measured in world or local space.
 */
using UnityEngine;

public enum OffsetSpace
{
    World,
    Local
}
