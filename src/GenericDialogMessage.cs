/// <summary>
/// Callback of a generic dialog button.
/// </summary>
public delegate void GenericDialogMessage();
