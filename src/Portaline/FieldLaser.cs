/*
 * Makes a thin laser strip that kills the player on contact while active. The entity is a
 * zero-size Solid, and its drawn strip is a 4 px wide band centered across the placed area along
 * the chosen axis. It can show a light that sweeps along the strip. Activate toggles the laser,
 * with optional hiding when off. The signal component and the deactivate signal name are exposed
 * through getters.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/FieldLaser")]

    [Tracked(true)]
    class FieldLaser : Solid
    {
        private Level level;
        private SignalGetComponent signal;
        private string signal_deactivate;
        private Rectangle rect;
        private Color color;
        private Color color_base;
        private VertexLight light;
        private float alpha;
        private float alpha_min;
        private float light_sin;
        private bool is_vertical;
        private bool is_show_light;
        private bool is_active;
        private bool is_invisible_when_deactivated;

        public FieldLaser(EntityData data, Vector2 offset) : base(data.Position + offset, 0, 0, false)
        {
            int field_width = 4;
            string direction = data.Attr("direction", "auto");

            // "auto" chooses vertical when width is at most 16 or not greater than height, e.g.
            // 8×40 or 30×30 is vertical and 40×8 is horizontal; "vertical" forces it and any other
            // value gives horizontal.
            is_vertical = direction == "auto" && (data.Width <= 16 || data.Width <= data.Height) || direction == "vertical";
            // The strip is centered across the area, e.g. a 24 px wide vertical area puts its left
            // edge at x + (24 - 4) / 2 = x + 10.
            rect = is_vertical ? new Rectangle((int)data.Position.X + (data.Width - field_width) / 2, (int)data.Position.Y, field_width, data.Height)
                : new Rectangle((int)data.Position.X, (int)data.Position.Y + (data.Height - field_width) / 2, data.Width, field_width);
            // The rect was built from the unshifted data position, so the level offset is added
            // here to put it in the same space as the entity.
            rect.X += (int)offset.X;
            rect.Y += (int)offset.Y;

            color_base = Methods.GetColorFromString(data.Attr("color", ""));
            alpha = data.Float("alpha", 0.3f);
            alpha_min = alpha;
            color = color_base * alpha;

            is_show_light = data.Bool("showLight", false);
            is_active = data.Bool("active", true);
            is_invisible_when_deactivated = data.Bool("invisibleWhenDeactivated", false);

            signal = new SignalGetComponent(data);
            signal_deactivate = data.Attr("signalDeactivate", "");

            // The kill hitbox covers the whole placed area, wider than the 4 px band that is
            // drawn.
            Add(new PlayerCollider(new Action<Player>(OnPlayer), new Hitbox(data.Width, data.Height, 0f, 0f), null));
        }

        private void OnPlayer(Player player)
        {
            // The collider stays on when inactive, so the active flag alone decides whether
            // contact kills.
            if (is_active)
                Methods.PlayerDieFromPoint(player, Center);
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = scene as Level;
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);

            // The light's starting position is replaced by Update on the first active frame.
            if (is_show_light)
                Add(light = new VertexLight(new Vector2(Width, Height) / 2, Color.White, 0.8f, 6, 16));

            if (!is_active && is_invisible_when_deactivated)
                Visible = false;
        }

        public override void Update()
        {
            base.Update();

            // An inactive laser neither fades nor moves its light, so both stay frozen until it is
            // switched back on.
            if (!is_active)
                return;

            if (alpha > alpha_min)
            {
                alpha -= 2f * Engine.DeltaTime;

                color = color_base * alpha;
            }

            if(light != null)
            {
                light_sin += 3f * Engine.DeltaTime;

                // The light slides along the strip between about 2 px from each end, with a period
                // of about 2.1 s (3 radians per second); its cross-axis coordinate is the strip
                // thickness.
                if (is_vertical)
                    light.Position = new Vector2(rect.Width, rect.Height / 2 + (rect.Height / 2 - 2) * (float)Math.Sin(light_sin));
                else
                    light.Position = new Vector2(rect.Width / 2 + (rect.Width / 2 - 2) * (float)Math.Sin(light_sin), rect.Height);
            }
        }

        public override void Render()
        {
            // An inactive laser that is still visible is drawn at 30% of its color.
            Draw.Rect(rect, color * (is_active ? 1 : 0.3f));
        }

        public void Activate()
        {
            // Activate flips the state, so calling it on an inactive laser turns it on and on an
            // active laser turns it off.
            is_active = !is_active;

            if (is_invisible_when_deactivated)
                Visible = is_active;
        }

        public void DeactivateIfActivated()
        {
            // Guarding with is_active makes this only ever turn the laser off.
            if (is_active)
                Activate();
        }

        public SignalGetComponent GetSignalComponent => signal;

        public string GetSignalDeactivate => signal_deactivate;

        public bool isActive => is_active;
    }
}
