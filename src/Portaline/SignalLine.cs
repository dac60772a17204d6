/*
 * Draws a rectangle of 8-unit tiles from one of two color textures and switches between them each
 * time Activate is called; the starting state comes from the map data.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/SignalLine")]
    class SignalLine : Entity
    {
        private MTexture texture_based;
        private MTexture texture_active;
        private SignalGetComponent signal;
        private int width;
        private int height;

        private bool is_activated;

        public SignalLine(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            string color = data.Attr("color", "").ToLower();
            texture_based = GFX.Game["Evidence02/objects_portal/signal_point/" + color + "00"];
            texture_active = GFX.Game["Evidence02/objects_portal/signal_point/" + color + "01"];

            // Tile counts per axis: a 24 by 16 area gives 3 by 2 tiles, and any remainder under 8
            // is dropped.
            width = data.Width / 8;
            height = data.Height / 8;
            signal = new SignalGetComponent(data);
            is_activated = data.Bool("activated", false);

            Depth = -9999996;

        }

        public void Activate()
        {
            is_activated = !is_activated;
        }
        /// <summary>
        /// Draws the tiles itself without calling the base render.
        /// </summary>
        public override void Render()
        {
            // The 01 texture shows while active, the 00 texture otherwise.
            MTexture use = is_activated ? texture_active : texture_based;
            for(int dx = 0; dx < width; dx++)
            {
                for (int dy = 0; dy < height; dy++)
                {
                    use.Draw(Position + new Vector2(8 * dx, 8 * dy));
                }
            }
        }

        public SignalGetComponent GetSignalComponent => signal;
    }
}
