/*
 * Callback signature that takes a single CylelinUser and returns nothing.
 */
using UnityEngine;

public delegate void UserLoginStateChangedHandler(CylelinUser user);
