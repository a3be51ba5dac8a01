/// <summary>
/// Callback signature that receives the picked icon as an integer index.
/// </summary>
public delegate void IconPickedDelegate(int index);
