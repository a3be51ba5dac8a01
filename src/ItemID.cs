/// <summary>
/// Enumerates items, abilities, features, hints and decals with implicit sequential values:
/// Undefined is 0, Pickup_SpeedBoost is 1, and so on down to Feature_LabyrinthMode. Members are not
/// grouped by kind, so inserting or reordering any member shifts the numeric value of every member
/// after it.
/// </summary>
public enum ItemID
{
    Undefined,
    Pickup_SpeedBoost,
    Feature_Multiplier,
    Pickup_Jump,
    Ability_JumpMaster,//Not a perk - just the required state for 3rd ability
    Ability_Magnet,
    Item_ObjectiveSlot0,
    Item_AbilitySlot2,
    Item_AbilitySlot3,
    Feature_RelayShare,
    Ability_JumpMaster2,
    Pickup_Shield,
    Ability_ShieldMaster,
    Ability_ShieldMaster2,
    Ability_TurningJets,
    Ability_Battery,
    Ability_Battery2,
    Ability_Magnet2,
    Item_MaxLevel,
    Feature_UserWorldPortals,
    Feature_ApocalypseMode,
    Feature_BadgeArea1,
    Feature_BadgeArea2,
    Pickup_RegionWarp,
    StartingMultiplier1,
    StartingMultiplier2,
    StartingMultiplier3,
    StartingMultiplier4,
    StartingMultiplier5,
    Hint_1,
    Hint_2,
    Hint_3,
    Hint_4,
    Hint_5,
    Hint_6,
    Hint_7,
    Decal_1,
    Decal_2,
    Decal_3,
    Decal_4,
    Decal_5,
    Decal_6,
    Decal_7,
    Decal_8,
    Decal_9,
    Decal_10,
    Feature_LabyrinthMode,
}
