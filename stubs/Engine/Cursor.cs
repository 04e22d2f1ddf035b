// Stand-in for UnityEngine.Cursor: remembers the cursor image.
namespace UnityEngine
{
    public static class Cursor
    {
        public static Texture2D current { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            current = texture;
        }

        internal static void Reset()
        {
            current = null;
        }
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }
}
