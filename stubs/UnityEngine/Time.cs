// Stand-in for UnityEngine.Time (Unity 4 API): game time advanced by the engine loop, one frame at a time.
namespace UnityEngine
{
    public static class Time
    {
        static float frameDelta;
        static bool inFixed;

        /// <summary>
        /// Inside a fixed step this still returns the frame clock, whereas Unity returns fixedTime
        /// when read from FixedUpdate.
        /// </summary>
        public static float time { get; private set; }
        public static float fixedTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }
        public static float deltaTime { get { return inFixed ? fixedDeltaTime * timeScale : frameDelta; } }
        public static float unscaledDeltaTime { get; private set; }

        internal static void ResetClock()
        {
            time = fixedTime = unscaledTime = 0f;
            frameCount = 0;
            frameDelta = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }

        internal static void BeginFrame(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            unscaledTime += seconds;
            frameDelta = seconds * timeScale;
            time += frameDelta;
        }

        internal static void BeginFixed() { inFixed = true; fixedTime += fixedDeltaTime; }
        internal static void EndFixed() { inFixed = false; }
    }
}
