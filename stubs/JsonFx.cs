// Stand-in for the JsonFx JSON serializer: the game only names its namespace (a namespace needs a type to exist in the built library).
namespace JsonFx.Json
{
	internal static class Placeholder { }
}
