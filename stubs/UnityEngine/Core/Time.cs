// Stand-in for UnityEngine.Time: scaled and unscaled clocks advanced by EngineLoop.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }

        public static float unscaledTime { get; internal set; }

        public static float unscaledDeltaTime { get; internal set; }

        public static float timeScale { get; set; } = 1;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float fixedTime { get; internal set; }

        public static float fixedUnscaledDeltaTime => fixedDeltaTime;

        public static int frameCount { get; internal set; }

        public static float realtimeSinceStartup { get; internal set; }

        public static float timeSinceLevelLoad => time - EngineLoop.levelLoadTime;

        /// <summary>
        /// This stub returns deltaTime unchanged, unlike Unity, which smooths it over recent
        /// frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;

        public static float maximumDeltaTime { get; set; } = 0.3333333f;
    }
}
