/// <summary>
/// Button layouts of the generic dialog.
/// </summary>
public enum DialogType
{
	OK,
	OK_CANCEL,
	YES_NO,
	YES_NO_CANCEL,
	YES_VIEW_CANCEL,
	CANCEL,
	NO_BUTTONS,
}
