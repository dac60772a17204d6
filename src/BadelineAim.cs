/*
 * Marks a TetrisBlock that is not fixed with a shrinking aim texture and, after a delay, fires one
 * bullet from the given entity toward the block's centre. Update counts the delay down, then adds
 * either a player-harming shot with the "reflect" argument or a friendly shot with gravity. The
 * aim is removed when the block becomes fixed or leaves the level, or once the fired shot is gone.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.BelveRel.Celestris;
using MonoMod.Utils;
using System.Linq;

namespace Celeste.Mod.BelveRel
{
    [Tracked]
    class BadelineAim : Entity
    {
        private Level level;

        private Entity baddy;
        
        private BasedShot shot;

        private MTexture texture_aim;
        private TetrisBlock block;
        private BulletTypeEnum color;

        /// <summary>
        /// Seconds left before firing; the shot is spawned in the first frame that brings it to
        /// zero or below.
        /// </summary>
        float delay;
        float scale_aim;
        bool is_shoot;

        bool is_can_damage_player;
        float grav;
        float ttl;

        public BadelineAim(Entity baddy, TetrisBlock block, BulletTypeEnum color, float delay, float ttl = 12, bool is_can_damage_player = true, float grav = 0)
        {
            level = baddy.SceneAs<Level>();
            this.baddy = baddy;
            this.block = block;
            this.texture_aim = GFX.Game["Evidence02/objects_mitaro/seeker_aim"];
            this.scale_aim = 0.8f;
            this.color = color;
            this.delay = delay;
            this.ttl = ttl;
            this.is_can_damage_player = is_can_damage_player;
            this.grav = grav;
        }

        public override void Update()
        {
            base.Update();
            // This check runs before the firing step, so a block that locks in place during the
            // delay cancels the shot.
            if (block.isFixed || !level.Contains(block))
            {
                RemoveSelf();
                return;
            }

            if (scale_aim > 0.4f)
            {
                // Shrinks at about 3.3 per second, so from 0.8 it drops past 0.4 in roughly 0.12 s
                // and then stays there, possibly a little under 0.4.
                scale_aim -= Engine.DeltaTime/0.3f;
            }

            if (!is_shoot)
            {
                delay -= Engine.DeltaTime;
                if (delay <= 0)
                {
                    is_shoot = true;
                    // The direction is taken once, at firing time, from the owner's centre to the
                    // block's centre, with length 300.
                    Vector2 vector = 300*Vector2.Normalize(block.Center-baddy.Center);
                    if (is_can_damage_player)
                    {
                        level.Add(shot = new BadelineShotEnemy(baddy.Center, vector, color, ttl, "reflect"));
                    }
                    else
                    {
                        level.Add(shot = new BadelineShotFriendly(baddy.Center, vector, color, ttl, grav));
                    }
                }
            } else
            {
                if (shot==null || block==null || !level.Contains(shot))
                {
                    RemoveSelf();
                }
            }
        }

        

        public override void Render()
        {
            base.Render();

            
            if (block != null && !block.isFixed)
            {
                texture_aim.DrawCentered(block.Center, Color.White, scale_aim);
            }

        }
        public TetrisBlock GetBlock
        {
            get{return block;}
        }
    }
}
