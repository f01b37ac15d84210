// Stand-in for UnityEngine.Application and Screen (Unity 4 API): a desktop Linux player; OpenURL is logged and
// Quit ends the run; the screen size is set by the start program.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2, WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
    }

    public static class Application
    {
        /// <summary>URLs asked for with OpenURL (not part of Unity's API).</summary>
        public static readonly List<string> openedURLs = new List<string>();

        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string srcValue = "";
        public static string absoluteURL = "";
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

        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }

        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }
}
