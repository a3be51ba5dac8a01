/// <summary>
/// Passed to IScreen.Process; it carries nothing.
/// </summary>
public class MenuStack
{
}
