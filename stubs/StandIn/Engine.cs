// Stand-in for the Unity engine (see README.md): StandIn.Engine, the harness handle on the stand-in engine's frame loop.
using System;

namespace StandIn
{
    public static class Engine
    {
        /// <summary>Length of one frame in seconds.</summary>
        public const float FrameTime = 1f / 30f;

        /// <summary>Runs one frame: time advances; FixedUpdate and rigid-body motion, Update, coroutines, Invoke timers,
        /// LateUpdate, then the frame's Destroy calls take effect.</summary>
        public static void Frame() => UnityEngine.CoreWorld.Frame(FrameTime);

        /// <summary>Runs frames for the given number of (game) seconds.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Destroys every live object at once and resets the clock (tests call it between cases).</summary>
        public static void Reset() => UnityEngine.CoreWorld.Reset();
    }
}
