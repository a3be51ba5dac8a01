/*
 * Lists four value kinds, Int, Long, String and Float, numbered 0 to 3.
 */
using UnityEngine;
using JsonFx.Json;
using System;

public enum SaveKeyType
{
    Int,
    Long,
    String,
    Float,
}
