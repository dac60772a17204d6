/*
 * A boss shot aimed at the player that lives for ttl seconds. When ttl runs out, it fades over 0.3
 * seconds, bursts eight trail particles in its color and removes itself. Its wall-reflection hook
 * breaks cracked temple blocks and tetris blocks that are fixed or not yet fixed, counting tetris
 * kills in the baddy stats, before the normal bounce.
 */
using Celeste.Mod.BelveRel.Celestris;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel {
    class BadelineShotEnemy : BossShot {
        private Color trace_color;
        private float ttl;
        /// <summary>
        /// walls_behaviour picks what BasedShot's collision callbacks do; ReflectWall here runs
        /// only when it is "reflect".
        /// </summary>
        public BadelineShotEnemy(Vector2 position, Vector2 speed, BulletTypeEnum color, float ttl, string walls_behaviour = "") : base(position, speed, color, walls_behaviour, false) {
            trace_color = Methods.GetColorFromBullet(color);
            this.ttl = ttl;
        }
        public override void Update() {
            base.Update();
            if (ttl > 0) {
                ttl -= Engine.DeltaTime;
            } else {
                if (alpha > 0) {
                    // alpha drops from 1 to 0 in 0.3 seconds, which is about 18 frames at 60 fps;
                    // the sprite tint follows it.
                    alpha -= Engine.DeltaTime / 0.3f;
                    sprite.Color = Color.White * alpha;
                } else {
                    for (int i = 0; i < 8; i++) {
                        level.ParticlesFG.Emit(FinalBossShot.P_Trail, Center, trace_color);
                    }
                    RemoveSelf();
                }
            }
        }
        protected override void ReflectWall(Platform platform, Vector2 direction, bool is_vertical) {
            // A TetrisBlockFigure counts only while it is not fixed; a TetrisBlockFixed always
            // counts.
            if ((platform is TempleCrackedBlock || platform is TetrisBlockFixed || (platform is TetrisBlockFigure && !(platform as TetrisBlock).isFixed))) {
                if (platform is TetrisBlock) {
                    BelveRelModule.Instance.SaveData.CelestrisTotalBlocksDestroyedBaddy++;
                    BelveRelModule.Instance.Session.CelestrisTotalBlocksDestroyedBaddy++;
                    ((TetrisBlock)platform).Destroy();
                } else if (platform is TempleCrackedBlock) {
                    ((TempleCrackedBlock)platform).Break(Center);
                }
                // BasedShot sets is_destroys_after_block to true, so unless a subclass changes it,
                // the shot ends on the block instead of bouncing.
                if (is_destroys_after_block) {
                    RemoveSelf();
                    return;
                }
            }
            base.ReflectWall(platform, direction, is_vertical);
        }
    }
}
