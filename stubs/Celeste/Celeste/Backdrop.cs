// Stand-in for the game's Backdrop: a background or foreground layer updated each frame, drawing nothing.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public abstract class Backdrop
    {
        public bool Visible = true;
        public bool UseSpritebatch = true;
        public Vector2 Position;
        public Vector2 Scroll = Vector2.One;
        public Vector2 Speed;
        public Color Color = Color.White;
        public bool LoopX = true, LoopY = true;
        public string Name;

        public virtual void Update(Scene scene) { }
        public virtual void BeforeRender(Scene scene) { }
        public virtual void Render(Scene scene) { }
        public virtual void Ended(Scene scene) { }
    }
}
