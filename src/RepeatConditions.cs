/*
 * Lists five repeat conditions, implicitly numbered 0 to 4 in order.
 */
using UnityEngine;

public enum RepeatConditions
{
    UntilDestroy,
    Count,
    FixedTime,
    PlayerTimeToPass_LessThan,
    PlayerDistance_X_LessThan,
}
