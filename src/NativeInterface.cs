/// <summary>
/// Native plugin hooks; this platform has no native plugin to start.
/// </summary>
public static class NativeInterface
{
	public static void DoNativeInit()
	{
	}
}
