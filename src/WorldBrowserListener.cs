/*
 * Declares an obsolete single-method callback that receives a selected WorldInfo.
 */
using UnityEngine;
[System.Obsolete("Use ActiveWorldInfo.Instance.selectedWorld")]
public interface WorldBrowserListener
{
    void NotifyWorldSelected(WorldInfo selectedWorld);
}
