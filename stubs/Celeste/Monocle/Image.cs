// Stand-in for the engine's drawable components: an Image shows one texture, a Sprite plays named
// animations frame by frame (rendering draws nothing).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle
{
    public abstract class GraphicsComponent : Component
    {
        public Vector2 Position;
        public Vector2 Origin;
        public Vector2 Scale = Vector2.One;
        public float Rotation;
        public Color Color = Color.White;
        public SpriteEffects Effects;

        protected GraphicsComponent(bool active) : base(active, true) { }

        public Vector2 RenderPosition
        {
            get => (Entity?.Position ?? Vector2.Zero) + Position;
            set => Position = value - (Entity?.Position ?? Vector2.Zero);
        }
    }

    public class Image : GraphicsComponent
    {
        public MTexture Texture;

        public Image(MTexture texture) : base(false) { Texture = texture; }
        internal Image(MTexture texture, bool active) : base(active) { Texture = texture; }

        public float Width => Texture?.Width ?? 0;
        public float Height => Texture?.Height ?? 0;

        public Image SetOrigin(float x, float y) { Origin = new Vector2(x, y); return this; }
        public Image CenterOrigin() { Origin = new Vector2(Width / 2f, Height / 2f); return this; }
        public Image JustifyOrigin(Vector2 at) { Origin = new Vector2(Width * at.X, Height * at.Y); return this; }

        /// <summary>
        /// Draws nothing here, unlike Monocle, which draws Texture at RenderPosition with Origin,
        /// Color, Scale, Rotation and Effects.
        /// </summary>
        public override void Render() { }
    }

    public class Sprite : Image
    {
        public class Animation
        {
            public float Delay;
            public MTexture[] Frames;
            public Chooser<string> Goto;
        }

        public Dictionary<string, Animation> Animations = new Dictionary<string, Animation>(StringComparer.OrdinalIgnoreCase);
        public Action<string> OnFinish;
        /// <summary>Called when an animation has shown its last frame (looping or not).</summary>
        public Action<string> OnLastFrame;
        public string Path;
        private readonly Atlas atlas;
        private Animation currentAnimation;
        private float animationTimer;

        public Sprite(Atlas atlas, string path) : base(null, true)
        {
            this.atlas = atlas;
            Path = path;
        }

        public bool Animating { get; private set; }
        public string CurrentAnimationID { get; private set; } = "";
        public int CurrentAnimationFrame { get; private set; }

        /// <summary>The frames path00, path01...: the listed ones, or four when none are listed.</summary>
        private MTexture[] Frames(string path, int[] frames)
        {
            Atlas from = atlas ?? new Atlas();
            if (frames.Length == 0) return from.GetAtlasSubtextures(Path + path).ToArray();
            return Array.ConvertAll(frames, i => from[Path + path + i.ToString("00")]);
        }

        public void Add(string id, string path, float delay = 1 / 15f, string into = null, params int[] frames) =>
            Animations[id] = new Animation { Delay = delay, Frames = Frames(path, frames), Goto = into == null ? null : new Chooser<string>(into, 1f) };

        public void AddLoop(string id, string path, float delay = 1 / 15f, params int[] frames) =>
            Animations[id] = new Animation { Delay = delay, Frames = Frames(path, frames), Goto = new Chooser<string>(id, 1f) };

        public bool Has(string id) => id != null && Animations.ContainsKey(id);

        /// <summary>Starts an animation; an id the sprite does not have leaves it as it was.</summary>
        public void Play(string id, bool restart = false, bool randomizeFrame = false)
        {
            if (CurrentAnimationID == id && !restart) return;
            // Unlike this stub, Monocle throws for an id that has no animation.
            if (id == null || !Animations.TryGetValue(id, out Animation anim)) return;
            CurrentAnimationID = id;
            currentAnimation = anim;
            Animating = anim.Delay > 0;
            CurrentAnimationFrame = randomizeFrame ? Calc.Random.Next(anim.Frames.Length) : 0;
            animationTimer = 0;
            SetFrame();
        }

        private void SetFrame()
        {
            if (currentAnimation.Frames.Length > 0) Texture = currentAnimation.Frames[CurrentAnimationFrame];
        }

        public override void Update()
        {
            if (!Animating || currentAnimation == null) return;
            animationTimer += Engine.DeltaTime;
            // This stub may step several frames in one update when Delay is shorter than the frame
            // time; Monocle advances at most one frame per update.
            while (Animating && animationTimer >= currentAnimation.Delay)
            {
                animationTimer -= currentAnimation.Delay;
                CurrentAnimationFrame++;
                if (CurrentAnimationFrame >= 0 && CurrentAnimationFrame < currentAnimation.Frames.Length)
                {
                    SetFrame();
                    continue;
                }
                string id = CurrentAnimationID;
                OnLastFrame?.Invoke(id);
                if (currentAnimation.Goto != null)
                {
                    string next = currentAnimation.Goto.Choose();
                    if (next == id) { CurrentAnimationFrame = 0; SetFrame(); }
                    else Play(next, true);
                }
                else
                {
                    CurrentAnimationFrame = Math.Clamp(CurrentAnimationFrame, 0, Math.Max(0, currentAnimation.Frames.Length - 1));
                    Animating = false;
                    animationTimer = 0;
                    OnFinish?.Invoke(id);
                }
            }
        }
    }
}
