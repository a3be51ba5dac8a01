/// <summary>
/// Base of the per-platform details kept for a world by IPlatform.PrecacheWorldInfoDetails.
/// </summary>
public class PlatformWorldInfoDetails
{
}
