/*
 * Serves as the shared base for placed field strips. It reads the active flag, the signal settings
 * and the orientation, and builds a strip rect of "fieldWidth" thickness centered across the
 * placed area in level coordinates. Added and Activate keep Visible, Active and Collidable equal
 * to is_active, so switching it turns the whole field on or off.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    class IField : Entity
    {
        protected Level level;

        protected Rectangle rect;
        protected bool is_active;
        protected bool is_vertical;

        private SignalGetComponent signal;

        public IField(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            // Fields here default to inactive, unlike FieldLaser, which defaults to active.
            is_active = data.Bool("active", false);

            signal = new SignalGetComponent(data);

            string directionType = data.Attr("direction", "auto");
            // Thickness defaults to 4; e.g. a vertical 20 px wide area puts the strip's left edge
            // at x + 8.
            int field_width = data.Int("fieldWidth", 4);

            // Orientation follows the same rule as FieldLaser: "auto" is vertical when width is at
            // most 16 or not greater than height.
            is_vertical = directionType == "auto" && (data.Width <= 16 || data.Width <= data.Height) || directionType == "vertical";
            rect = is_vertical ? new Rectangle((int)data.Position.X + (data.Width - field_width) / 2, (int)data.Position.Y, field_width, data.Height)
                : new Rectangle((int)data.Position.X, (int)data.Position.Y + (data.Height - field_width) / 2, data.Width, field_width);

            // The rect is built from the unshifted data position, so the level offset is added to
            // match the entity's coordinates.
            rect.X += (int)offset.X;
            rect.Y += (int)offset.Y;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);

            level = scene as Level;


            // Active false stops Update and Collidable false its player and holdable colliders,
            // so an inactive field also skips its collisions and effects.
            Visible = is_active;
            Active = is_active;
            Collidable = is_active;
        }

        public virtual void Activate()
        {
            // Activate toggles rather than sets, so two calls return the field to its starting
            // state.
            is_active = !is_active;

            Visible = is_active;
            Active = is_active;
            Collidable = is_active;
        }



        public SignalGetComponent GetSignalComponent => signal;
    }
}
