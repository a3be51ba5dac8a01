// Stand-in for the Unity 4 engine's PS Vita extension (UnityEngine.PSVita); the video player holds nothing.
namespace UnityEngine.PSVita
{
	public static class PSVitaVideoPlayer
	{
		public static void TransferMemToHeap() { }
	}
}
