// Stand-in for the Kelper mod: the nail the player swings with its binding, and the nail collider that
// other entities add to be hit by it.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace Celeste.Mod.Kelper
{
    public static class KelperModule
    {
        /// <summary>Pressed by the host's input script as "SwingButton".</summary>
        public static VirtualButton SwingButton => Settings.NailBinding.Button;
        public static KelperSettings Settings { get; } = new KelperSettings();
    }

    public class KelperSettings
    {
        public ButtonBinding NailBinding { get; set; } = new ButtonBinding(Buttons.X, Keys.X);
    }

    public static class KelperAPI
    {
        /// <summary>A component that calls the handler, an Action&lt;Player, Vector2&gt;, when a nail swing hits its entity.</summary>
        public static Component CreateNailCollider(Delegate handler) => new NailCollider((Action<Player, Vector2>)handler);
    }

    /// <summary>Each press of the swing button hits a 24x16 box in front of the player (above or below when aiming so).</summary>
    public class NailCollider : Component
    {
        private readonly Action<Player, Vector2> onHit;

        public NailCollider(Action<Player, Vector2> onHit) : base(true, false) { this.onHit = onHit; }

        public override void Update()
        {
            if (!KelperModule.SwingButton.Pressed || Entity.Collider == null) return;
            Player player = Scene.Tracker.GetEntity<Player>();
            if (player == null || player.Dead) return;
            Vector2 dir = Input.MoveY.Value != 0 ? new Vector2(0, Input.MoveY.Value) : new Vector2((int)player.Facing, 0);
            Vector2 center = player.Center + dir * 14;
            Rectangle swing = dir.X != 0 ? new Rectangle((int)center.X - 12, (int)center.Y - 8, 24, 16) : new Rectangle((int)center.X - 8, (int)center.Y - 12, 16, 24);
            if (Entity.CollideRect(swing)) onHit(player, dir);
        }
    }
}

namespace Kelper
{
    /// <summary>The mod's root namespace; this mod imports it and calls nothing in it.</summary>
    public static class KelperNamespace { }
}
