/*
 * A boss shot that never harms the player and always reflects off walls, with an optional
 * lifetime, downward gravity and a bounce off the level's top edge. Like the enemy shot, it fades
 * and bursts into particles once ttl ends. It also breaks cracked temple and tetris blocks it
 * reflects from, counting them in the baddy stats.
 */
using Celeste.Mod.BelveRel.Celestris;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel {
    class BadelineShotFriendly : BossShot {
        private Color trace_color;
        private float ttl;
        private float grav;
        private bool is_bounce_top;
        /// <summary>
        /// The default ttl of 9999999 seconds keeps the shot alive until it leaves the level or is
        /// removed by a hit.
        /// </summary>
        public BadelineShotFriendly(Vector2 position, Vector2 speed, BulletTypeEnum color, float ttl=9999999f, float grav=0.0f, bool is_bounce_top=true) 
            : base(position, speed, color, "reflect", false) {
            // Set after the base constructor, so when BasedShot.Added runs it sees false: no kill
            // on contact and no bullets-avoided count.
            is_damage_player = false;
            trace_color = Methods.GetColorFromBullet(color);
            this.ttl = ttl;
            this.grav = grav;
            this.is_bounce_top = is_bounce_top;
        }

        public override void Update() {
            base.Update();
            if (ttl > 0) {
                ttl -= Engine.DeltaTime;
            } else {
                if (alpha > 0) {
                    alpha -= Engine.DeltaTime / 0.3f;
                    sprite.Color = Color.White * alpha;
                } else {
                    for (int i = 0; i < 8; i++) {
                        level.ParticlesFG.Emit(FinalBossShot.P_Trail, Center, trace_color);
                    }
                    RemoveSelf();
                }
            }
            if (grav > 0) {
                // grav adds to Speed.Y each second; only positive values are applied, so it only
                // pulls downward.
                Speed.Y += grav * Engine.DeltaTime;
            }
            if (is_bounce_top && Speed.Y < 0) {
                // Tests the next frame's position, so a rising shot turns before its center passes
                // the top. Example: center at Top+2 with Speed.Y −240 at 1/60 s would move 4 px
                // up, so the speed flips.
                if (Center.Y + Speed.Y * Engine.DeltaTime < level.Bounds.Top) {
                    Speed.Y *= -1;
                }
            }
        }

        protected override void ReflectWall(Platform platform, Vector2 direction, bool is_vertical) {
            // Once ttl has gone below zero, the fading shot ignores walls and passes through them.
            if (ttl < 0) return;
            if ((platform is TempleCrackedBlock || platform is TetrisBlockFixed || (platform is TetrisBlockFigure && !(platform as TetrisBlock).isFixed))) {
                if (platform is TetrisBlock) {
                    BelveRelModule.Instance.SaveData.CelestrisTotalBlocksDestroyedBaddy++;
                    BelveRelModule.Instance.Session.CelestrisTotalBlocksDestroyedBaddy++;
                    ((TetrisBlock)platform).Destroy();
                } else if (platform is TempleCrackedBlock) {
                    ((TempleCrackedBlock)platform).Break(Center);
                }
                if (is_destroys_after_block) {
                    RemoveSelf();
                    return;
                }
            }
            base.ReflectWall(platform, direction, is_vertical);
        }
    }
}
