// Stand-in for Unity's UnityEngine.Screen, Display, DisplayInfo, QualitySettings and UnityEngine.Device.Screen (engine not rebuilt): one 1920x1080 display; settings are kept, nothing is shown.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct DisplayInfo
    {
        public int width;
        public int height;
        public string name;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        /// <summary>
        /// Width and height change at once here, while in Unity the switch takes effect only after
        /// the current frame.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        public static void GetDisplayLayout(List<DisplayInfo> displayLayout)
        {
            displayLayout.Clear();
            displayLayout.Add(new DisplayInfo { width = Display.main.systemWidth, height = Display.main.systemHeight, name = "Display 1" });
        }

        /// <summary>
        /// Does nothing here, while Unity moves the main window.
        /// </summary>
        public static void MoveMainWindowTo(ref DisplayInfo display, Vector2Int position) { }
    }

    public class Display
    {
        public static Display[] displays = { new Display() };
        public static Display main => displays[0];

        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public static class QualitySettings
    {
        private static int level;

        public static int vSyncCount { get; set; } = 1;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = index;
    }
}

namespace UnityEngine.Device
{
    public static class Screen
    {
    }
}
