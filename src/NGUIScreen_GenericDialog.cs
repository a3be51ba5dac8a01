/*
 * Shows a reusable modal dialog. DoDialog sets the title and message, chooses which of the OK, No
 * and Cancel buttons appear, links them for key navigation and stores one callback per button.
 * DoDialogWithInput builds on DoDialog by adding a text field whose OK handler validates the input
 * and keeps the dialog open while the validator returns a message. Each button closes the dialog
 * before calling its callback.
 */
using UnityEngine;


public class NGUIScreen_GenericDialog : NGUIScreen_Base
{
	public UILabel title;
	public UILabel msg;
	
	public UIInput inputBox;
	public UILabel inputPrompt;

	public GameObject okButton;
	public GameObject cancelButton;
	public GameObject noButton;
	public UIGrid buttonGrid;

	StringDialogMessageValidate onOKInputMessage = null;
	GenericDialogMessage onOKMessage = null;
	GenericDialogMessage onCancelMessage = null;
	GenericDialogMessage onNoMessage = null;

	GameObject previousSelection = null;

	public void DoDialog(string title, string message, DialogType type, GenericDialogMessage onOK, GenericDialogMessage onCancel, GenericDialogMessage onNo)
	{
		// reign everything in
		if(gameObject.activeInHierarchy)
		{
			gameObject.SetActive(false);
		}

		this.title.text = title;
		msg.text = message;

		// Example: YES_NO shows OK (relabelled YES) and No; CANCEL shows only Cancel; NO_BUTTONS
		// shows none.
		bool hasOKButton = (type != DialogType.NO_BUTTONS) && (type != DialogType.CANCEL);
		bool hasCancelButton = type == DialogType.OK_CANCEL || type == DialogType.YES_NO_CANCEL || type == DialogType.YES_VIEW_CANCEL || type == DialogType.CANCEL;
		bool hasNoButton = type == DialogType.YES_NO || type == DialogType.YES_NO_CANCEL || type == DialogType.YES_VIEW_CANCEL;

		okButton.SetActive(hasOKButton);
		cancelButton.SetActive(hasCancelButton);
		noButton.SetActive(hasNoButton);

		gameObject.SetActive(true); // reenable show

		if(type == DialogType.YES_NO || type == DialogType.YES_NO_CANCEL || type == DialogType.YES_VIEW_CANCEL)
		{
			okButton.GetComponentInChildren<UILabel>().text = "YES";
			okButton.GetComponent<UIKeyNavigation>().onRight = noButton;
			noButton.GetComponent<UIKeyNavigation>().onLeft = okButton;
			noButton.GetComponent<UIKeyNavigation>().onRight = cancelButton;
			cancelButton.GetComponent<UIKeyNavigation>().onLeft = noButton;
		}
		else
		{
			if(okButton.activeSelf)
			{
				okButton.GetComponentInChildren<UILabel>().text = "OK";
				okButton.GetComponent<UIKeyNavigation>().onRight = cancelButton;
			}
			
			if(cancelButton.activeSelf)
			{
				cancelButton.GetComponent<UIKeyNavigation>().onLeft = okButton;
			}
		}

		if(noButton.activeSelf)
		{
			if(type == DialogType.YES_VIEW_CANCEL)
			{
				noButton.GetComponentInChildren<UILabel>().text = "VIEW TERMS";
			}
			else
			{
				noButton.GetComponentInChildren<UILabel>().text = "NO";
			}
		}
		
		inputBox.gameObject.SetActive(false);
		inputPrompt.gameObject.SetActive(false);
		
		msg.gameObject.SetActive(true);
		
		// Clears any validator left by an earlier input dialog, so a plain OK runs onOKMessage.
		onOKInputMessage = null;
		onOKMessage = onOK;
		onCancelMessage = onCancel;
		onNoMessage = onNo;

		buttonGrid.Reposition();

		RaceTheSunHUD.UpdateBrassMonkeyLogoVisibility();
	}
	
	public void DoDialogWithInput(string title, string message, bool showOK, bool showCancel, StringDialogMessageValidate onOK, GenericDialogMessage onCancel)
	{
		DialogType type = showCancel ? DialogType.OK_CANCEL : DialogType.OK;
		
		// OK gets no plain callback here because in input mode OK goes through the validator.
		DoDialog(title, message, type, null, onCancel, null);
		
		inputBox.gameObject.SetActive(true);
		inputPrompt.gameObject.SetActive(true);
		
		msg.gameObject.SetActive(false);
		
		inputPrompt.text = message;
		onOKInputMessage = onOK;
	}
	
	public override void OnEnable ()
	{
		base.OnEnable ();

		UIEventListener.Get(okButton).onClick = onClickOK;
		UIEventListener.Get(cancelButton).onClick = onClickCancel;
		UIEventListener.Get(noButton).onClick = onClickNo;
	}
	
	public override void OnDisable ()
	{
		base.OnDisable ();
		OnScreenExit();
	}
	
	void onClickOK(GameObject obj)
	{
		if(onOKInputMessage != null)
		{		
			StringDialogMessageValidate oldFunc = onOKInputMessage;
			string result = onOKInputMessage(inputBox.value);
			
			// If the validator opened another dialog, the stored validator has changed, and this
			// check leaves the new dialog alone. An empty result closes the dialog; any other text
			// replaces the prompt and keeps it open.
			if(onOKInputMessage == oldFunc)
			{
				// reset if it wasn't changed.
				if(result == string.Empty)
				{
					
					gameObject.SetActive(false);
				}
				else
				{
					inputPrompt.text = result;
				}
			}
		}
		else
		{
			// Closed before the callback runs, so a callback that opens a new dialog does not have
			// it hidden straight afterwards.
			gameObject.SetActive(false);
			if(onOKMessage != null)
			{
				onOKMessage();
			}
		}
	}
	
	void onClickCancel(GameObject obj)
	{
		gameObject.SetActive(false);
		if(onCancelMessage != null)
		{
			onCancelMessage();
		}
	}
	
	void onClickNo(GameObject obj)
	{
		gameObject.SetActive(false);
		if(onNoMessage != null)
		{
			onNoMessage();
		}
	}

	public override GameObject GetDefaultSelectedButton()
	{
		// OK is preferred, then Cancel; a NO_BUTTONS dialog returns null.
		if(okButton.activeSelf)
		{
			return okButton;
		}
		else if(cancelButton.activeSelf)
		{
			return cancelButton;
		}

		return null;
	}
}
