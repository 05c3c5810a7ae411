// Stand-in for Unity's legacy UnityEngine.Input, KeyCode, Cursor, CursorLockMode and CursorMode (engine not rebuilt): headless, no button is ever down and the mouse is where the Input System's mouse is; a key is down for one frame when the host presses it (PressKey, not a Unity API).
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition => InputSystem.Mouse.current.position.value;
        public static Vector2 mouseScrollDelta => Vector2.zero;

        static KeyCode s_key;
        static int s_keyFrame = -1;

        // Not a Unity API: the host presses a key; GetKeyDown reads it in the next frame.
        public static void PressKey(KeyCode key)
        {
            s_key = key;
            s_keyFrame = Time.frameCount + 1;
        }

        public static bool GetKeyDown(KeyCode key) => key == s_key && Time.frameCount == s_keyFrame;
        public static bool GetMouseButtonDown(int button) => false;
    }

    public enum KeyCode
    {
        F1 = 282, F2, F3, F4, F5, F6,
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined,
    }

    public enum CursorMode
    {
        Auto,
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
