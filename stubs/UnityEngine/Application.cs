// Stand-in for UnityEngine.Application and Screen (Unity 4 API): a desktop Linux player; OpenURL is logged and
// Quit ends the run; the screen size is set by the start program.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, PS3 = 9, XBOX360 = 10, Android = 11, NaCl = 12, LinuxPlayer = 13,
        FlashPlayer = 15, MetroPlayerX86 = 18, WP8Player = 21, BB10Player = 22, TizenPlayer = 23
    }

    public static class Application
    {
        /// <summary>URLs asked for with OpenURL (not part of Unity's API).</summary>
        public static readonly List<string> openedURLs = new List<string>();

        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        public static bool isWebPlayer { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string srcValue = "";
        public static string absoluteURL = "";
        public static int targetFrameRate = -1;
        public static bool runInBackground;
        public static string persistentDataPath { get { return PlayerPrefs.DataFolder; } }
        public static string dataPath { get { return System.AppContext.BaseDirectory; } }
        public static string unityVersion { get { return "4.6.0"; } }
        public static int loadedLevel { get; private set; }
        public static string loadedLevelName { get; private set; } = "";

        public static void OpenURL(string url) { openedURLs.Add(url); Debug.Log("OpenURL: " + url); }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            Engine.quitRequested = true;
        }

        public static void LoadLevel(int index) { loadedLevel = index; loadedLevelName = index.ToString(); Engine.LoadLevel(loadedLevelName); }
        public static void LoadLevel(string name) { loadedLevelName = name; Engine.LoadLevel(name); }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
        public static bool fullScreen;
        public static float dpi = 96f;
        public static bool showCursor = true;
        public static bool lockCursor;
        public static int sleepTimeout;

        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Resolution[] resolutions { get { return new[] { currentResolution }; } }

        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }
}
