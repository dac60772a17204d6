/*
 * A translucent shadow sprite starts 180 pixels below its placed position and stays invisible
 * until the player's centre rises above a point 10 pixels below that placed position. Once
 * activated, it glides up to its placed position each frame and emits yellow dust particles at
 * regular intervals.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Celestris;
using Microsoft.Xna.Framework;
using Monocle;
using FMOD.Studio;
using static On.Monocle.EntityList;
using Celeste.Mod.Helpers;
using Celeste.Mod.BelveRel.Aux;
using static Celeste.Textbox;


namespace Celeste.Mod.BelveRel
{
    [CustomEntity("BelveRel/HKShadowPlayer")]
    internal class HKShadowPlayer : Entity
    {
        private Level level;
        private Player player;
        private Vector2 dest;
        private bool is_activated;
        public HKShadowPlayer(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            dest = Position;
            // The placed position is kept in dest, and the entity starts 180 pixels lower so it
            // can rise into place.
            Position += new Vector2(0f, 180f);
            Sprite spr = GFX.SpriteBank.Create("HollowKnight_PlayerShadow");
            spr.Color = Color.White * 0.6f;
            Add(spr);
        }
        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            level = scene as Level;
            player = level.Tracker.GetEntity<Player>();
        }
        public override void Update()
        {
            base.Update();
            if (!is_activated && player != null && !player.Dead && player.Center.Y < dest.Y + 10f)
            {
                is_activated = true;
            }
            if (is_activated)
            {
                // Each frame covers 12% of the remaining gap, so the approach slows as it nears
                // dest and depends on frame rate. For example, a 180-pixel gap becomes 158.4 after
                // one frame.
                Position += 0.12f * (dest - Position);     
                if (Scene.OnInterval(0.12f))
                {
                    // The dust offset is -6 to 5 horizontally and 18 to 23 downward, because
                    // Random.Next excludes its upper bound.
                    level.ParticlesFG.Emit(ParticleTypes.Dust, Center + new Vector2(Calc.Random.Next(-6, 6), Calc.Random.Next(18, 24)), Color.Yellow);
                }
            }

        }
        public override void Render()
        {
            if(is_activated)
                base.Render();
        }
    }
}
