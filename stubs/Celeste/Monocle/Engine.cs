// Stand-in for the engine's global state: the current scene and the frame timing (60 frames a second).
using System;
using Microsoft.Xna.Framework;

namespace Monocle
{
    public class Engine
    {
        public static Engine Instance { get; internal set; } = new Engine();
        public static Scene Scene { get; set; }
        public static float DeltaTime { get; internal set; } = 1f / 60f;
        public static float RawDeltaTime { get; internal set; } = 1f / 60f;
        public static float TimeRate = 1f;
        public static float TimeRateB = 1f;
        public static float EffectiveTimeRate => TimeRate * TimeRateB;
        public static float FreezeTimer;
        public static ulong FrameCounter { get; internal set; }
        public static int Width { get; } = 320;
        public static int Height { get; } = 180;
        public static int ViewWidth { get; } = 1920;
        public static int ViewHeight { get; } = 1080;
        public static Color ClearColor = Color.Black;
        public static bool DashAssistFreeze;

        /// <summary>Runs one frame of the current scene.</summary>
        public static void Step()
        {
            RawDeltaTime = 1f / 60f;
            DeltaTime = RawDeltaTime * TimeRate * TimeRateB;
            FrameCounter++;
            MInput.Update();
            Scene scene = Scene;
            if (scene == null) return;
            // Frozen frames skip rendering here too, unlike Monocle, which still renders in its
            // separate draw step while FreezeTimer runs.
            if (FreezeTimer > 0) { FreezeTimer = Math.Max(FreezeTimer - RawDeltaTime, 0); return; }
            scene.BeforeUpdate();
            scene.Update();
            scene.AfterUpdate();
            scene.BeforeRender();
            scene.Render();
            scene.AfterRender();
        }
    }
}
