/*
 * Runs the scene that sets up the MultiplyPlayer section. OnBegin swaps the c03 flags, sends the
 * door signal, activates the first MultiplyPlayer but hides it, and locks the player. The
 * coroutine waits for the player to land, walks them 16 px and then to the first info's position.
 * It spawns a custom Badeline dummy and has the second info fly to it, or shows an error line when
 * a piece is absent. OnEnd shows the MultiplyPlayer again, leaves the flags at yesbaddy off and
 * nobaddy on, and sends "c03_start". If the scene was skipped, it first moves the player to the
 * walk target.
 */
using System;
using System.Collections;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.BelveRel;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline
{
    /// <summary>
    /// Uses the first MultiplyPlayer in the level; without one the scene shows its error line.
    /// </summary>
    internal class CS_Fusion_C03 : CutsceneEntity
    {
        private Player player;

        private MultiplyPlayer entity_mult;

        private BadelineDummyCustom dummy;

        public CS_Fusion_C03(Player player) : base(true, false)
        {
            this.player = player;
            base.Tag = Tags.HUD;
        }

        public override void OnBegin(Level level)
        {
            // The two flags are always set as a pair with opposite values. The scene turns them
            // over again when the dummy spawns.
            level.Session.SetFlag("c03_yesbaddy", true);
            level.Session.SetFlag("c03_nobaddy", false);
            PortalController.SendSignal(level, "c03_doorstart", true);
            // Stays null when the level has no MultiplyPlayer. Every later use checks for that.
            this.entity_mult = level.Entities.FindFirst<MultiplyPlayer>();
            if (this.entity_mult != null)
            {
                this.entity_mult.Visible = false;
                this.entity_mult.Activate();
            }
            Methods.PlayerLock(this.player, true);
            base.Add(new Coroutine(this.Cutscene(level), true));
        }

        private IEnumerator Cutscene(Level level)
        {
            while (!this.player.OnGround(1))
            {
                yield return null;
            }
            yield return 0.2f;
            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_C03A", new Func<IEnumerator>[0]);
            yield return 0.2f;
            yield return this.player.DummyWalkTo(this.player.Center.X + 16f, false, 1f, false);
            yield return 0.2f;
            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_C03B", new Func<IEnumerator>[0]);
            // The walk is skipped when either the MultiplyPlayer or its first info is missing, and
            // the dialogue still continues.
            if (this.entity_mult != null && this.entity_mult.GetInfo(0) != null)
            {
                yield return this.player.DummyWalkTo(this.entity_mult.GetInfo(0).GetPosition.X, false, 1.6f, false);
            }
            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_C03C", new Func<IEnumerator>[0]);
            // Places the dummy 32 px behind the player and 24 px up. Facing left gives +32 x, and
            // facing right gives -32 x.
            Vector2 pos_dummy = this.player.Center + new Vector2(32 * ((this.player.Facing == Facings.Left) ? 1 : -1), -24f);
            // An existing BadelineDummy in the level overrides that position with its own center.
            BadelineDummy entity_dummy = level.Entities.FindFirst<BadelineDummy>();
            if (entity_dummy != null)
            {
                pos_dummy = entity_dummy.Center;
            }
            level.Session.SetFlag("c03_yesbaddy", false);
            level.Session.SetFlag("c03_nobaddy", true);
            level.Add(this.dummy = new BadelineDummyCustom(this.player, pos_dummy, "", 27f, false, true, ""));
            // The first missing piece chooses which error line is shown. Only when all are present
            // does the second info fly to the dummy.
            if (this.entity_mult == null)
            {
                yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_C03_ERROR00", new Func<IEnumerator>[0]);
            }
            else if (this.entity_mult.GetInfo(1) == null)
            {
                yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_C03_ERROR01", new Func<IEnumerator>[0]);
            }
            else if (this.dummy == null)
            {
                yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_C03_ERROR02", new Func<IEnumerator>[0]);
            }
            else
            {
                yield return this.entity_mult.GetInfo(1).BadelineDummyFlyTo(this.dummy);
            }
            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_C03D", new Func<IEnumerator>[0]);
            base.EndCutscene(level, true);
            yield break;
        }

        public override void OnEnd(Level level)
        {
            if (this.entity_mult != null)
            {
                this.entity_mult.Visible = true;
            }
            level.Session.SetFlag("c03_yesbaddy", false);
            level.Session.SetFlag("c03_nobaddy", true);
            if (this.dummy != null)
            {
                this.dummy.Vanish();
            }
            // A skip cuts short the walk to the first info, so the player is placed there instead.
            // The position is 8 px above that info's position, and the MultiplyPlayer is looked up
            // again here.
            if (base.WasSkipped)
            {
                MultiplyPlayer entity_mult = level.Entities.FindFirst<MultiplyPlayer>();
                if (entity_mult != null && entity_mult.GetInfo(0) != null)
                {
                    this.player.Center = entity_mult.GetInfo(0).GetPosition + new Vector2(0f, -8f);
                }
            }
            // Sent on every end, skipped or not.
            PortalController.SendSignal(level, "c03_start", true);
            Methods.PlayerLock(this.player, false);
        }
    }
}
