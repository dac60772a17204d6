/*
 * A solid door, vertical or horizontal, that opens by turning off its collision and closes by
 * restoring it, with matching animations and sounds. Activate either toggles the door or, when
 * more than one activation is required, counts signals up and down and opens only once the count
 * reaches the threshold. Closing also fires every soft-lock trigger set to "OnDoorClose" and
 * pushes the player and any pellet shots out of the door. The two Softlock methods force a state
 * and then lock it, so ordinary Open and Close calls do nothing afterwards; only another softlock
 * call can change it.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/Door")]
    class Door : Solid
    {
        private Sprite sprite;
        private SignalGetComponent signal;
        private string signal_close, signal_open;
        private bool is_horiz;

        /// <summary>
        /// count_activations is the running sum of +1 activations and -1 deactivations, and
        /// count_activations_max is the threshold. A threshold of 1 or less means plain toggling.
        /// </summary>
        private int count_activations, count_activations_max;
        /// <summary>
        /// is_softlocked makes Open and Close return early; only the Softlock methods set it.
        /// </summary>
        private bool is_opened, is_softlocked;
        /// <summary>
        /// Thickness is 8 px, or 16 when "fat". Length is doorHeight (default 24), running along y
        /// for a vertical door and along x for a horizontal one.
        /// </summary>
        public Door(EntityData data, Vector2 offset)
            : base(data.Position + offset,
                  data.Bool("horizontal") ? data.Int("doorHeight", 24) : data.Bool("fat") ? 16 : 8,
                  data.Bool("horizontal") ? (data.Bool("fat") ? 16 : 8) : data.Int("doorHeight", 24),
                safe: false)
        {
            is_horiz = data.Bool("horizontal");
            is_opened = data.Bool("opened");
            signal_close = data.Attr("signalClose", "");
            signal_open = data.Attr("signalOpen", "");
            count_activations_max = data.Int("activations", 1);
            count_activations = 0;
            
            // Shifting the collider by half its size makes Position the door's center; e.g. a
            // vertical 8×24 door spans -4..4 in x and -12..12 in y.
            this.Collider.Left -= Collider.Width / 2;
            this.Collider.Top -= Collider.Height / 2;

            signal = new SignalGetComponent(data);
            
            // The sprite ID is built as "Portal_Door" + style + "Horiz" or "Vert" + length, e.g.
            // "Portal_DoorNormalVert24".
            Add(sprite = GFX.SpriteBank.Create("Portal_Door" + data.Attr("style", "Normal") +
                (is_horiz ? "Horiz" : "Vert") + data.Int("doorHeight", 24).ToString()));
            string color = data.Attr("color", "");
            if (color != "")
                sprite.Color = Methods.GetColorFromString(color);
            // Doors that start open take the silent path: the static "opened" animation and no
            // sound.
            if (is_opened) Open(true);
        }

        /// <summary>
        /// A door built from code is always 8 px thick and needs one activation, so Activate
        /// toggles it. It has no style, tint or signal names, and its signal component is made from
        /// empty entity data.
        /// </summary>
        public Door(Vector2 position, bool is_horizontal, bool is_opened = false, int height = 24)
            : base(position,
                  is_horizontal ? height : 8,
                  is_horizontal ? 8 : height,
                safe: false)
        {
            is_horiz = is_horizontal;
            this.is_opened = is_opened;
            count_activations_max = 1;
            this.Collider.Left -= Collider.Width / 2;
            this.Collider.Top -= Collider.Height / 2;

            signal = new SignalGetComponent(new EntityData());

            Add(sprite = GFX.SpriteBank.Create("Portal_DoorNormal" +
                (is_horizontal ? "Horiz" : "Vert") + height.ToString()));
            if (is_opened) Open(true);
        }

        public void Activate(bool is_activate)
        {
            // With a single required activation the argument is ignored, and every call flips the
            // door.
            if (count_activations_max <= 1)
            {
                if (is_opened) Close();
                else Open();
            }
            else
            {
                // E.g. with 3 required, three activations bring the count to 3 and open the door;
                // one deactivation drops it to 2 and closes it again.
                count_activations += is_activate ? 1 : -1;
                if (!is_opened && count_activations >= count_activations_max)
                    Open();
                else if (is_opened && count_activations < count_activations_max)
                    Close();
            }
        }

        public void Open(bool is_silently = false)
        {
            if (is_softlocked) return;
            sprite.Play(is_silently ? "opened" : "open");
            if (!is_silently)
                Audio.Play("event:/portal/Door Open");
            is_opened = true;
            // Turning off collision is what lets the player and objects pass through the open
            // door.
            Collidable = false;
        }

        public void Close()
        {
            if (is_softlocked) return;
            sprite.Play("close");
            Audio.Play("event:/portal/Door Close");
            is_opened = false;
            Collidable = true;
            Level level = base.SceneAs<Level>();

            // Soft-lock triggers run after the state change, so they see the door already closed.
            foreach (PortalSoftlockTrigger trigger in level.Entities.FindAll<PortalSoftlockTrigger>().FindAll(t => t.GetTrigger == "OnDoorClose"))
                trigger.CheckAction();

            
            // A player caught inside the closing door is pushed out toward whichever side their
            // center is on.
            Player player = level.Tracker.GetEntity<Player>();
            if (player != null && player.CollideCheck(this))
            {
                if (is_horiz) { if (player.Center.Y < Center.Y) player.Bottom = Top; else player.Top = Bottom; }
                else { if (player.Center.X < Center.X) player.Right = Left; else player.Left = Right; }
            }
            // Pellet shots inside the door get the same push, so they are not left inside a solid
            // that has just reappeared.
            foreach(PelletShot e in level.Entities.FindAll<PelletShot>())
            {
                if (e.CollideCheck(this))
                {
                    if (is_horiz) { if (e.Center.Y < Center.Y) e.Bottom = Top; else e.Top = Bottom; }
                    else { if (e.Center.X < Center.X) e.Right = Left; else e.Left = Right; }
                }
            }
        }

        public void SoftlockOpen(bool is_silently = false)
        {
            // An already open door is only locked. Otherwise the lock is cleared for one call so
            // Open can run, then set again. This is why SoftlockClose after SoftlockOpen still
            // closes the door.
            if (is_opened)
            {
                is_softlocked = true;
                return;
            }
            is_softlocked = false;
            Open(is_silently);
            is_softlocked = true;
        }

        public void SoftlockClose()
        {
            if (!is_opened)
            {
                is_softlocked = true;
                return;
            }
            is_softlocked = false;
            Close();
            is_softlocked = true;
        }

        public SignalGetComponent GetSignalComponent { get { return signal; } }
        public string GetSignalOpen { get { return signal_open; } }
        public string GetSignalClose { get { return signal_close; } }
        public bool isOpened { get { return is_opened; } }
        /// <summary>
        /// Activations still needed to open; e.g. 3 required and 1 counted gives 2.
        /// </summary>
        public int GetCountActivationsRest { get { return count_activations_max - count_activations; } }
    }
}
