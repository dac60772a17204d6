/*
 * Marks a rectangular area with a direction read from "direction", which defaults to Up. It
 * updates and draws nothing of its own. Other code can test points with isVectorInside or read the
 * rectangle directly.
 */
using System;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity(new string[]
    {
        "BelveRel/HelpySpikes"
    })]
    internal class HelpySpikes : Actor
    {
        private Rectangle rect;

        private DirectionEnum dir;

        public HelpySpikes(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            // The rectangle's top-left corner is the entity's Center as it is at construction. Its
            // size comes from the entity data.
            this.rect = new Rectangle((int)this.Center.X, (int)this.Center.Y, data.Width, data.Height);
            this.dir = PortalController.GetDirectionFromString(data.Attr("direction", "Up"));
        }

        public override void Update()
        {
            base.Update();
        }

        public override void Render()
        {
            base.Render();
        }

        // The point is truncated to integers before the test. Rectangle.Contains includes the left
        // and top edges but excludes the right and bottom ones.
        public bool isVectorInside(Vector2 v)
        {
            return this.rect.Contains(new Point((int)v.X, (int)v.Y));
        }

        public Rectangle GetRectangle
        {
            get
            {
                return this.rect;
            }
        }
    }
}
