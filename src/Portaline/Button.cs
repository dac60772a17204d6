/*
 * Turns a side-mounted button into a pressure plate: each subclass polls CheckActivated from
 * Update and calls the inherited Activate or Deactivate, which send the signal and shift the
 * pressed sprite. The constructor builds a thin hitbox along the side named by direction. The
 * player reference is looked up when the entity is added and again every frame until it is found.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    internal class Button:ISignalSend
    {
        private Player player;
        private Image image_idle;
        private Image image_press;
        private Vector2 vector_press;

        private Collider press_collider;

        private string direction;

        public Button(EntityData data, Vector2 offset): base(data, offset)
        {
            direction = data.Attr("direction", "Down");

            // Shifts the entity so the placed point becomes the center of a 24 by 24 tile; the
            // hitbox offsets below are measured from this corner.
            Left -= 12;
            Top -= 12;

            // The pressed sprite is added first, so the idle sprite draws over it.
            Add(image_press = new Image(GFX.Game["Evidence02/objects_portal/button/" + GetImagePress(direction)]));
            Add(image_idle = new Image(GFX.Game["Evidence02/objects_portal/button/" + GetImageIdle(direction)]));
            vector_press = Vector2.Zero;

            // This is the inset from each end of the pad: 5 gives a 14 px pad, and a wide button
            // gets 2 and a 20 px pad. The 5 px thick strip lies on the named side, e.g. Down
            // covers x 5..19, y 19..24.
            int delPress = data.Bool("wide") ? 2 : 5;

            switch (direction)
            {
                case "Left":
                    press_collider = new Hitbox(5, 24 - 2 * delPress, 0, delPress);
                    vector_press.X = -1;
                    break;
                case "Right":
                    press_collider = new Hitbox(5, 24 - 2 * delPress, 19, delPress);
                    vector_press.X = 1;
                    break;
                case "Up":
                    press_collider = new Hitbox(24 - 2 * delPress, 5, delPress, 0);
                    vector_press.Y = -1;
                    break;
                case "Down":
                    press_collider = new Hitbox(24 - 2 * delPress, 5, delPress, 19);
                    vector_press.Y = 1;
                    break;
                default:
                    // Any other direction string gets a zero-size hitbox and no press offset.
                    press_collider = new Hitbox(0, 0, 24, 24);
                    break;
            }

            Collider = press_collider;
        }

        protected virtual string GetImageIdle(string direction)
        {
            return "idle" + direction;
        }

        protected virtual string GetImagePress(string direction)
        {
            return "press" + direction;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            player = level.Tracker.GetEntity<Player>();
        }

        public override void Update()
        {
            base.Update();
            if (player == null)
                player = level.Tracker.GetEntity<Player>();
        }

        public override bool Activate()
        {
            bool a = base.Activate();
            if(a)
            {
                Audio.Play("event:/portal/Button Leg");
                // Moves the pressed sprite one pixel toward the mounted side, e.g. (0,1) for Down.
                image_press.Position = vector_press;
            }
            return a;
        }

        public override bool Deactivate()
        {
            bool a = base.Deactivate();
            if (a)
            {
                image_press.Position = Vector2.Zero;
            }
            return a;
        }

        /// <summary>
        /// Counts as pressed when the player, or any IHoldable entity with isCollideButtons set,
        /// overlaps the pad hitbox. Every call scans all such entities.
        /// </summary>
        public bool CheckActivated()
        {
            return ( (player != null && press_collider.Collide(player)) ||
                level.Entities.FindAll<IHoldable>().Exists(t=> (t.isCollideButtons && press_collider.Collide(t))) );
        }

        public Collider GetCollider => press_collider;
    }
}
