/*
 * Lists five lighting properties, implicitly numbered 0 to 4.
 */
using UnityEngine;

public enum LightOverrideType
{
    Sky_Color,
    Ambient_Light,
    Sunlight_Color,
    Sunlight_Intensity,
    Fog_Color,
}
