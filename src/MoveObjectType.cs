/*
 * Lists five movement modes, four interpolation curves plus Accelerate, numbered 0 to 4.
 */
using UnityEngine;

public enum MoveObjectType
{
    Interpolate_Linear,
    Interpolate_Smooth,
    Interpolate_EaseIn,
    Ineterpolate_EaseInSteep,
    Accelerate,
}
