/*
 * Two callback signatures: success receives server info, failure a message string.
 */
using UnityEngine;

public delegate void OnServerInfoFetched(CurrentServerInfo serverInfo);
public delegate void OnServerInfoFailedDelegate(string message);
