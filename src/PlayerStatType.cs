/*
 * Enumerates player statistics as implicitly numbered values, with Undefined as 0. Blank lines
 * between groups don't affect the numbering.
 */
using UnityEngine;
using FogQuery;

public enum PlayerStatType
{
    /// <summary>
    /// Each later member is one more than the one before, so CoinsCollected is 1 and Score is 2.
    /// Inserting a member renumbers every member after it.
    /// </summary>
    Undefined,
    CoinsCollected,
    Score,
    RegionsCleared,
    Collisions,
    SunsetsReached,
    RoundsPlayed,
    Regions_NoCollisions,
    SpeedBoosts_Collected,
    JumpPowerupsUsed,
    SecondsPlayed,
    CoinsCollected_Region,
    CoinsCollected_InAir,
    SpeedBoostsCollected_Region,
    SpeedBoostsCollected_InAir,
    WarpsUsed,
    DistanceTraveled,
    DistanceTraveled_InAir,
    Regions_NoTris,

    Score_Region,
    Score_NoAttachments,

    MultiplierReached,
    ShieldsUsed,
    CloudsTouched,
    BarrelRolls,
    DoubleJumps,

    RegionsCleared_TurnRight,
    RegionsCleared_TurnLeft,
    RegionsCleared_Apocalypse,
    BarrelRolls_Region,
    UserPortalsUsed,


}
