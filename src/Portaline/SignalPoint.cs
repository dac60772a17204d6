/*
 * A single signal marker that flips between two color images on each Activate and always starts on
 * the 00 image.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/SignalPoint")]
    class SignalPoint : Entity
    {
        private Image image_based;
        private Image image_alt;
        private SignalGetComponent signal;
        private bool is_activated;

        /// <summary>
        /// The position is moved 4 units up and left of the map point.
        /// </summary>
        public SignalPoint(EntityData data, Vector2 offset) : base(data.Position+offset-new Vector2(4f,4f))
        {
            string color = data.Attr("color", "").ToLower();

            Add(image_based = new Image(GFX.Game["Evidence02/objects_portal/signal_point/"+color + "00"]));
            Add(image_alt = new Image(GFX.Game["Evidence02/objects_portal/signal_point/"+color + "01"]));
            // Starts on the 00 image, which matches is_activated starting false.
            image_alt.Visible = false;

            signal = new SignalGetComponent(data);

            Depth = -9999996;

        }

        public void Activate()
        {
            is_activated = !is_activated;
            image_based.Visible = !is_activated;
            image_alt.Visible = is_activated;
        }
        public SignalGetComponent GetSignalComponent => signal;
    }
}
