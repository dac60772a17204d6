/*
 * Closes the Celestris/MultiplyPlayer section. OnBegin starts the coroutine, pauses the game state
 * and turns off infinite dashes. It also sends "c03_finish" and removes every figure generator,
 * MultiplyPlayer, its buffers and every lemon limiter. The coroutine sets the c03 flags, then
 * destroys each non-fixed TetrisBlock one by one, 0.03 s apart, counting as it goes. After that it
 * ends the scene. On a skip, OnEnd uses that count to destroy only the blocks that are left.
 */
using System.Collections;
using System.Collections.Generic;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.BelveRel;
using Celeste.Mod.BelveRel.Celestris;

namespace Celeste.Mod.BelveRel.Portaline
{
    internal class CS_Fusion_C03B : CutsceneEntity
    {
        private Player player;

        private List<TetrisBlock> looseBlocks;

        private int destroyedCount;

        public CS_Fusion_C03B(Player player) : base(true, false)
        {
            this.player = player;
        }

        public override void OnBegin(Level level)
        {
            base.Add(new Coroutine(this.Cutscene(level), true));
            GameController.SetGameState(GameStateEnum.Paused);
            CelestrisGridEntity.Instance.isInfiniteDashes = false;
            PortalController.SendSignal(level, "c03_finish", true);
            foreach (CelestrisFigureGenerator t in level.Entities.FindAll<CelestrisFigureGenerator>())
            {
                t.RemoveSelf();
            }
            foreach (MultiplyPlayer t in level.Entities.FindAll<MultiplyPlayer>())
            {
                t.RemoveSelf();
            }
            foreach (MultiplyPlayer.MultiplyPlayerBuffer t in level.Entities.FindAll<MultiplyPlayer.MultiplyPlayerBuffer>())
            {
                t.RemoveSelf();
            }
            foreach (ExplosiveLemonLimiter t in level.Entities.FindAll<ExplosiveLemonLimiter>())
            {
                t.RemoveSelf();
            }
        }

        private IEnumerator Cutscene(Level level)
        {
            level.Session.SetFlag("c03_yesbaddy", true);
            level.Session.SetFlag("c03_nobaddy", false);
            // Loose blocks are those whose isFixed is false. Fixed blocks are left in place.
            var positions = level.Entities.FindAll<TetrisBlock>().FindAll(t => !t.isFixed);
            // Kept so that OnEnd walks the same list in the same order as the coroutine.
            this.looseBlocks = positions;
            foreach (var block in positions)
            {
                block.Destroy();
                // Counted before the wait, so the count always equals the number of blocks already
                // destroyed.
                this.destroyedCount++;
                yield return 0.03f;
            }
            base.EndCutscene(level, true);
        }

        /// <summary>
        /// This scene never locks the player; when skipped, the loose blocks not yet destroyed are destroyed here.
        /// </summary>
        public override void OnEnd(Level level)
        {
            if (base.WasSkipped)
            {
                // With 5 loose blocks and a skip after 2 were destroyed, destroyedCount is 2 and
                // indices 2 to 4 are destroyed. If the coroutine never stored the list, it is
                // searched again and the loop starts from the current count.
                var blocks = this.looseBlocks ?? level.Entities.FindAll<TetrisBlock>().FindAll(t => !t.isFixed);
                for (int i = this.destroyedCount; i < blocks.Count; i++)
                {
                    blocks[i].Destroy();
                }
            }
        }
    }
}
