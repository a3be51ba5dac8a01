/// <summary>
/// Top-level game state; GS_Unititialized keeps its original spelling.
/// </summary>
public enum CurrentGameState
{
	GS_Unititialized,
	GS_LaunchScreen,
	GS_Playing,
	GS_GameOver,
	GS_EditMode,
}
