/*
 * Base behaviour for a UI screen that controls which object is selected when the screen appears
 * and can fade the screen in through a deferred tween event. EnableScreen activates the object,
 * makes the panel transparent and starts a coroutine that fires the stored event two frames later.
 * OnEnable and NotifyBecameTopmost restore the remembered selection, falling back to the
 * subclass's default button. RecordSelectedObject keeps that memory limited to objects under this
 * screen.
 */
using UnityEngine;
using System.Collections;

public class NGUIScreen_Base : MonoBehaviour {

    private GameObject lastSelectedObject = null;
	public string onEnableTweenEvent = string.Empty;
	private string tweenEventToFire = string.Empty;
	
    // convenience functions for shorter code
    public GameState Game()
    {
        return GameState.Instance();
    }
   
    public Player ThePlayer()
    {
        if (Game())
            return Game().mPlayer;

        return null;
    }
	
	// helper function to map up a callback
	public static void MapButtonOnClickFunction(string objectName, UIEventListener.VoidDelegate function)
	{
		// GameObject.Find only finds active objects by name; when nothing is found the error is
		// logged and no handler is added.
		GameObject obj = GameObject.Find(objectName);
		if (obj)
		{
			UIEventListener.Get(obj).onClick += function;
		}
		else
		{
			Debug.LogError("Couldn't find object to map button click: " + objectName);
		}
	}

    public void DoAutoSelectObject()
    {
        if (this.gameObject.activeInHierarchy)
            AutoSelectObject();
    }

    void AutoSelectObject()
    {
        GameObject defaultSelection = GetDefaultSelectedButton();

        // A recorded selection always wins. The default button is used only when nothing is
        // recorded, for example after RecordSelectedObject(null).
        if (lastSelectedObject)
        {
            NGUIManager.SetSelectedObject(lastSelectedObject);
        }
        else if (defaultSelection && this.gameObject.activeInHierarchy)
        {
            NGUIManager.SetSelectedObject(defaultSelection);
        }
    }

    public virtual GameObject GetDefaultSelectedButton()
    {
        // The base version returns null, so unless a subclass overrides this, AutoSelectObject
        // selects nothing when no selection is recorded.
        if (Debug.isDebugBuild)
            Debug.LogWarning("GetDefaultSelectionButton returning null for " + gameObject.name);
        return null;
    }
	
	public virtual void EnableScreen()
	{
		// SetActive(true) on an already active object does not raise OnEnable, so it is called
		// directly to still notify the manager and reselect.
		if (gameObject.activeSelf)
			OnEnable();  // fire OnEnable first
		
		gameObject.SetActive(true);
		
		if (onEnableTweenEvent != string.Empty)
		{
			NGUIManager.Instance().DisableInputForTime(0.4f);
			// The panel stays transparent until the deferred tween event fires.
			GetComponent<UIPanel>().alpha = 0.0f;
			// The coroutine is started by name and takes no argument, so the event name is passed
			// through this field. Stopping it first keeps two quick calls from leaving two pending
			// fires.
			tweenEventToFire = onEnableTweenEvent;
			StopCoroutine("FireTweenEvent_Deferred");
			StartCoroutine("FireTweenEvent_Deferred");
		}
	}
	
	public void OnTweenOutFinished()
	{
        // don't hide if returning from popup!
        if (NGUIManager.TopMostScreen() != this)
            gameObject.SetActive(false);
	}
	
	public IEnumerator FireTweenEvent_Deferred()
	{
		yield return null;  // wait a frame to fire event
		yield return null;  // wait another frame
		NGUIManager.ActivateCodeEvent(tweenEventToFire);
	}

    public virtual void OnEnable()
    {
        NGUIManager.NotifyScreenActivated(this, true);

        AutoSelectObject();
    }

    public virtual void OnDisable()
    {
    }
	
	public virtual void BrowseLeft() {}
	public virtual void BrowseRight() {}

    public virtual void OnScreenExit()
    {
		NGUIManager.Instance().DisableInputForTime(0.25f);   // prevent input from popped screen for 1/4 second
        NGUIManager.NotifyScreenActivated(this, false);
    }

    public void RecordSelectedObject(GameObject obj)
    {
        if (obj == null)  // null is ok, will trigger auto select
            lastSelectedObject = null;
        else
        {
            // must be child of this screen or child components will erroneously clear screen's last selected
            if (obj.transform.IsChildOf(this.transform))
                lastSelectedObject = obj;
        }
    }

    public void NotifyBecameTopmost()
    {
        AutoSelectObject();
    }
}
