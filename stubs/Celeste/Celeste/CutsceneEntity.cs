// Stand-in for the game's CutsceneEntity: OnBegin when added, OnEnd when it ends or is skipped.
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Host;

namespace Celeste
{
    public abstract class CutsceneEntity : Entity
    {
        public bool WasSkipped;
        public bool RemoveOnSkipped = true;
        public bool EndingChapterAfter;
        public Level Level;
        public bool Running { get; private set; }
        public bool FadeInOnSkip = true;

        public bool ContinueOneFrame;
        public bool RestoreTime = true;

        public CutsceneEntity(bool fadeInOnSkip = true, bool endingChapterAfter = false, bool continueOneFrame = false, bool restoreTime = true)
        {
            ContinueOneFrame = continueOneFrame;
            RestoreTime = restoreTime;
            FadeInOnSkip = fadeInOnSkip;
            EndingChapterAfter = endingChapterAfter;
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            Start();
        }

        public void Start()
        {
            Level = Scene as Level;
            Running = true;
            Level.StartCutscene(SkipCutscene, FadeInOnSkip, EndingChapterAfter);
            Level.ActiveCutscene = this;
            // The host log gets a line at each cutscene start and end, with skipped ones marked;
            // the game's CutsceneEntity writes no such log.
            HostLog.Print("cutscene", "start " + GetType().Name);
            OnBegin(Level);
        }

        private void SkipCutscene(Level level)
        {
            WasSkipped = true;
            EndCutscene(level, RemoveOnSkipped);
        }

        public abstract void OnBegin(Level level);
        public abstract void OnEnd(Level level);

        public void EndCutscene(Level level, bool removeSelf = true)
        {
            if (!Running) return;
            Running = false;
            level.EndCutscene();
            if (level.ActiveCutscene == this) level.ActiveCutscene = null;
            HostLog.Print("cutscene", "end " + GetType().Name + (WasSkipped ? " (skipped)" : ""));
            OnEnd(level);
            if (removeSelf) RemoveSelf();
        }

        public static IEnumerator CameraTo(Vector2 target, float duration, Ease.Easer ease = null, float delay = 0f)
        {
            if (delay > 0) yield return delay;
            Level level = Engine.Scene as Level;
            Vector2 from = level.Camera.Position;
            for (float p = 0; p < 1f; p += Engine.DeltaTime / Math.Max(duration, 0.0001f))
            {
                level.Camera.Position = from + (target - from) * (ease ?? Ease.Linear)(p);
                yield return null;
            }
            level.Camera.Position = target;
        }
    }
}
