// Stand-in for the FogQuery package: the game only names its namespace (a namespace needs a type to exist in the built library).
namespace FogQuery
{
	internal static class Placeholder { }
}
