// A plain stand-in for the game engine's UnityEngine API, not the engine: only what the mod calls,
// and a frame count that the host advances.
namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public static class Time
	{
		public static int frameCount;
	}
}
