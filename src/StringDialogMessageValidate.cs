/*
 * Signature for a validator that takes dialog input text and returns a string.
 */
using UnityEngine;

public delegate string StringDialogMessageValidate( string inputText );
