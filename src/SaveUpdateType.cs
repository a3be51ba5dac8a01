/*
 * Lists four update rules, Never through Always, numbered 0 to 3.
 */
using UnityEngine;
using JsonFx.Json;

public enum SaveUpdateType
{
    Never,
    Lesser,
    Greater,
    Always,
}
