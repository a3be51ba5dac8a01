using UnityEngine;
using JsonFx.Json;

/// <summary>
/// The comment on each state records which profile is active and whether stored credentials are
/// valid.
/// </summary>
public enum LoginState
{
    NotLoggedIn,//LOCAL profile, saved credentials are valid for connect to online server and verify connection
    LoggedIn,//ONLINE profile, existing save profile is updating, saved credentials are valid for connect to online server and verify connection
    GuestLogin,//GUEST profile, existing save profile is updating
    WaitingResponse,//requesting data from online server or verify it
    /// <summary>
    /// Only in this state is the register dialog shown, because the stored credentials are invalid.
    /// </summary>
    RegisterDialog,//LOCAL profile, saved credentials are INVALID, need to show register dialog

}
