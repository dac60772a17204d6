/*
 * Runs a short scene in which a Badeline figure splits off from the player. The player is locked
 * in OnBegin, and the coroutine waits until they stand on ground. It then plays the split sound,
 * spawns a custom dummy at the player's position and floats it up and to the right. After the
 * dialogue it ends the scene. OnEnd makes any spawned dummy vanish, sets both session flags and
 * unlocks the player.
 */
using System;
using System.Collections;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.BelveRel;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline
{
    internal class CS_Fusion_B03 : CutsceneEntity
    {
        private Player player;

        private BadelineDummyCustom dummy;

        public CS_Fusion_B03(Player player) : base(true, false)
        {
            this.player = player;
            base.Tag = Tags.HUD;
        }

        public override void OnBegin(Level level)
        {
            Methods.PlayerLock(this.player, true);
            base.Add(new Coroutine(this.Cutscene(level), true));
        }

        private IEnumerator Cutscene(Level level)
        {
            // Polls every frame, so the dummy spawns from a grounded position instead of mid-air.
            while (!this.player.OnGround(1))
            {
                yield return null;
            }
            yield return 0.2f;
            Audio.Play("event:/char/badeline/maddy_split");
            level.Session.SetFlag("b03_maddyskin", true);
            level.Add(this.dummy = new BadelineDummyCustom(this.player, this.player.Position, "", 27f, false, true, ""));
            // Target is 16 px right of and 16 px above the spawn point, which is the player's
            // position.
            yield return this.dummy.FloatTo(this.dummy.Position + new Vector2(16f, -16f), -1, true, false, false);
            yield return 0.2f;
            yield return Textbox.Say("CC_EVIDENCE02_FUSION_DIALOGUE_B03", new Func<IEnumerator>[0]);
            base.EndCutscene(level, true);
            yield break;
        }

        public override void OnEnd(Level level)
        {
            if (this.dummy != null)
            {
                this.dummy.Vanish();
            }
            // Set on every end, skipped or not, so later logic can rely on the flags after this
            // scene.
            level.Session.SetFlag("b03_maddyskin", true);
            level.Session.SetFlag("b03_baddyprotect", true);
            Methods.PlayerLock(this.player, false);
        }
    }
}
