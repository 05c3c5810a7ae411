// Stand-in for Unity's legacy UnityEngine.Input, KeyCode, Cursor, CursorLockMode and CursorMode (engine not rebuilt): headless, no key or button is ever down; the mouse is where the Input System's mouse is.
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition => InputSystem.Mouse.current.position.value;
        public static Vector2 mouseScrollDelta => Vector2.zero;

        public static bool GetKeyDown(KeyCode key) => false;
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
