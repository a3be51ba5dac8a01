/// <summary>
/// A community world offered by the platform as the day's portal world (CurrentServerInfo.portalWorld).
/// </summary>
public class ModWorldData
{
}
