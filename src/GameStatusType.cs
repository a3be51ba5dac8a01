/// <summary>
/// Kind of a message shown on the player's HUD.
/// </summary>
public enum GameStatusType
{
	Normal,
}
