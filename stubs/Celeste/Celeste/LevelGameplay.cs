// Stand-in for the game's Level extras the mod calls: displacement bursts, flashes and screen wipes
// (drawing nothing), particle systems, the camera lock mode, wind, the strawberry counter, time-rate modifiers and
// cutscene skipping.
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public partial class Level
    {
        public enum CameraLockModes { None, BoundsX, BoostSequence }

        public CameraLockModes CameraLockMode;
        public DisplacementRenderer Displacement = new DisplacementRenderer();
        public Vector2 Wind;
        public TotalStrawberriesDisplay strawberriesDisplay;
        public Color FlashColor;
        public bool FlashDrawPlayer;
        public ParticleSystem Particles, ParticlesBG, ParticlesFG;
        private Action<Level> skipCutscene;

        /// <summary>The level's own HUD and particle entities, kept across rooms.</summary>
        private void AddLevelParts()
        {
            Add(strawberriesDisplay = new TotalStrawberriesDisplay());
            Add(ParticlesBG = new ParticleSystem(8000, 500));
            Add(Particles = new ParticleSystem(-8000, 500));
            Add(ParticlesFG = new ParticleSystem(-50000, 500));
            ParticlesBG.Tag = Particles.Tag = ParticlesFG.Tag = Tags.Global;
        }

        public void Flash(Color color, bool drawPlayerOver = false)
        {
            FlashColor = color;
            FlashDrawPlayer = drawPlayerOver;
        }

        /// <summary>Makes the running cutscene unskippable.</summary>
        public void CancelCutscene() => skipCutscene = null;

        /// <summary>Pause during a skippable cutscene skips it, closing its textboxes.</summary>
        private void UpdateCutsceneSkip()
        {
            if (!InCutscene || skipCutscene == null || !Input.Pause.Pressed) return;
            Input.Pause.ConsumePress();
            Action<Level> skip = skipCutscene;
            skipCutscene = null;
            SkippingCutscene = true;
            foreach (Textbox textbox in Entities.FindAll<Textbox>()) textbox.RemoveSelf();
            skip(this);
            SkippingCutscene = false;
        }

        /// <summary>The time rate is the product of the enabled TimeRateModifiers.</summary>
        private void ApplyTimeRate()
        {
            float rate = 1f;
            foreach (TimeRateModifier m in Tracker.GetComponentsOf<TimeRateModifier>()) if (m.Enabled) rate *= m.Multiplier;
            Engine.TimeRate = rate;
        }

        /// <summary>Where the camera goes this frame: centred on the player, within the room, held on one axis by a lock mode.</summary>
        private Vector2 CameraFollow(Player player)
        {
            Vector2 to = new Vector2(
                Math.Clamp(player.X - 160, Bounds.Left, Math.Max(Bounds.Left, Bounds.Right - 320)),
                Math.Clamp(player.Y - 90, Bounds.Top, Math.Max(Bounds.Top, Bounds.Bottom - 180)));
            if (CameraLockMode == CameraLockModes.BoundsX) to.Y = Camera.Y;
            else if (CameraLockMode == CameraLockModes.BoostSequence) to.X = Camera.X;
            return to;
        }
    }

    /// <summary>The level's heat-haze bursts: kept only as a count, nothing is drawn.</summary>
    public class DisplacementRenderer
    {
        public int Bursts;

        public void AddBurst(Vector2 position, float duration, float radiusFrom, float radiusTo, float alpha = 1f,
            Ease.Easer alphaEaser = null, Ease.Easer radiusEaser = null) => Bursts++;
    }

    /// <summary>A full-screen transition: after its duration it calls OnComplete and goes.</summary>
    public abstract class ScreenWipe : Entity
    {
        public bool WipeIn;
        public Action OnComplete;
        public float Duration = 0.5f;
        public float Percent;

        public ScreenWipe(Scene scene, bool wipeIn, Action onComplete = null)
        {
            WipeIn = wipeIn;
            OnComplete = onComplete;
            Tag = Tags.Global | Tags.HUD;
            scene.Add(this);
        }

        public override void Update()
        {
            base.Update();
            if (Percent >= 1f) return;
            Percent = Math.Min(1f, Percent + Engine.RawDeltaTime / Duration);
            if (Percent < 1f) return;
            OnComplete?.Invoke();
            RemoveSelf();
        }
    }

    public class FadeWipe : ScreenWipe
    {
        public FadeWipe(Scene scene, bool wipeIn, Action onComplete = null) : base(scene, wipeIn, onComplete) { }
    }

    /// <summary>The burst an entity shows when it dies; goes after a moment and calls OnEnd.</summary>
    public class DeathEffect : Component
    {
        public Color Color;
        public Vector2? Offset;
        public Action OnEnd;
        public float Percent;

        public DeathEffect(Color color, Vector2? offset = null) : base(true, false)
        {
            Color = color;
            Offset = offset;
        }

        public override void Update()
        {
            if ((Percent += Engine.DeltaTime / 0.6f) < 1f) return;
            OnEnd?.Invoke();
            RemoveSelf();
        }
    }
}
