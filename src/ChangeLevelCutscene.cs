/*
 * Runs a cutscene that clears the current challenge and moves the player to another room. OnBegin
 * locks the player and starts the Cutscene coroutine. The coroutine shows optional dialogue,
 * removes hostile shots and chasers, and, depending on the two flags, destroys loose Tetris
 * figures and label entities. It then waits for the player to land, plays a sleep pose and starts
 * a fade wipe. When the wipe finishes it calls EndCutscene, and OnEnd unloads the room, loads
 * room_to and respawns the player near teleport_point, carrying strawberries across.
 */
using System.Collections;
using System.Collections.Generic;
using Celeste.Mod.BelveRel.Celestris;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.BelveRel.Aux;
using static Celeste.Textbox;


namespace Celeste.Mod.BelveRel
{
    public class ChangeLevelCutscene : CutsceneEntity
    {
        private Player player;
        /// <summary>
        /// Point passed to Level.GetSpawnPoint on room change; the respawn uses the spawn returned
        /// for it, not this exact position.
        /// </summary>
        private Vector2 teleport_point;
        private string room_to;
        private string dialogue;
        /// <summary>
        /// is_destroy_figures removes unfixed TetrisBlockFigure entities, and is_destroy_labels
        /// hides CelestrisNextFigures and absorbs CelestrisParamLabel entities.
        /// </summary>
        private bool is_destroy_figures, is_destroy_labels;


        public ChangeLevelCutscene(Player player, string room_to, Vector2 teleport_point, bool is_destroy_figures, bool is_destroy_labels, string dialogue = "") : base()
        {
            this.player = player;
            this.room_to = room_to;
            this.teleport_point = teleport_point;
            this.is_destroy_figures = is_destroy_figures;
            this.is_destroy_labels = is_destroy_labels;
            this.dialogue = dialogue;
        }
        /// <summary>
        /// The player stays locked from here until OnEnd unlocks it just before the new room loads.
        /// </summary>
        public override void OnBegin(Level level)
        {
            Methods.PlayerLock(player, true);
            DashRefillBlockDestroy.Clear();
            Add(new Coroutine(Cutscene(level)));
        }
        private IEnumerator Cutscene(Level level)
        {
            // An empty or null dialogue key skips the textbox and the 0.2 s pause after it.
            if (!string.IsNullOrEmpty(dialogue))
            {
                yield return Say(dialogue);
                yield return 0.2f;
            }
            Audio.Play("event:/game/07_summit/gem_get");
            Glitch.Value = 0f;
            Distort.Anxiety = 0f;
            level.Flash(Color.White, true);
            // Only shots that can still damage the player are removed; other BasedShot instances
            // are left in place.
            foreach (var item in level.Entities.FindAll<BasedShot>().FindAll(t => t.isCanDamagePlayer))
            {
                item.RemoveSelf();
            }
            foreach (var item in level.Entities.FindAll<BadelineChaserBoss>())
            {
                item.RemoveSelf();
            }
            foreach (var item in level.Entities.FindAll<BadelineChaserAngwy>())
            {
                item.RemoveSelf();
            }
            if (is_destroy_figures)
            {
                foreach (var item in level.Entities.FindAll<TetrisBlockFigure>().FindAll(t => !t.isFixed))
                {
                    item.Destroy();
                }
            }
            if (is_destroy_labels)
            {
                foreach (var item in level.Entities.FindAll<CelestrisNextFigures>())
                {
                    item.Visible = false;
                }
                List<CelestrisParamLabel> list = level.Entities.FindAll<CelestrisParamLabel>();
                foreach (var item in list)
                {
                    // For each label, a displacement burst and two AbsorbOrbs targeting the player
                    // play before it is removed, and the 0.2 s yield staggers the labels one after
                    // another.
                    level.Displacement.AddBurst(item.Center, 0.4f, 8f, 64f, 0.5f, Ease.QuadOut, Ease.QuadOut);
                    for (int i = 0; i < 2; i++)
                    {
                        level.Add(new AbsorbOrb(item.Center, player));
                    }
                    item.RemoveSelf();
                    yield return 0.2f;
                }
            }
            // The sleep animation is held back until the player is on the ground, so a player who
            // is airborne when the cutscene starts finishes falling first.
            while (!player.OnGround())
            {
                yield return null;
            }
            player.StateMachine.State = 11;
            Audio.SetMusic(null);
            player.Facing = Facings.Right;
            yield return 1f;
            // Auto-animation is turned off so the "sleep" animation set on the next line is not
            // replaced.
            player.DummyAutoAnimate = false;
            player.Sprite.Play("sleep");
            Audio.Play("event:/char/madeline/campfire_sit", player.Position);
            yield return 2f;
            // EndCutscene runs only once the fade-out wipe completes, so OnEnd's room swap happens
            // behind a fully faded screen.
            Scene.Add(new FadeWipe(Scene, false, delegate
            {
                EndCutscene(level);
            }));
            yield break;
        }
        public override void OnEnd(Level level)
        {
            // The room swap is deferred to the end of the frame so unloading and loading do not
            // happen while entities are still updating.
            level.OnEndOfFrame += delegate
            {
                // Strawberries following the old player are stored before it is removed and
                // restored after the session points at the new room, so they are not lost with the
                // removed player.
                Leader.StoreStrawberries(player.Leader);
                Scene.Remove(player);
                level.UnloadLevel();
                level.Session.Dreaming = false;
                level.Session.Level = room_to;
                level.Session.FirstLevel = false;
                Leader.RestoreStrawberries(player.Leader);
                // The session's respawn point is set before LoadLevel so the new player spawns
                // there.
                level.Session.RespawnPoint = new Vector2?(level.GetSpawnPoint(teleport_point));
                Methods.PlayerLock(player, false);
                level.LoadLevel(Player.IntroTypes.WakeUp, false);
                // LoadLevel creates a new Player entity, so the followers are restored again onto
                // that new instance when one is found.
                Player entity = level.Tracker.GetEntity<Player>();
                if (entity != null)
                {
                    Leader.RestoreStrawberries(entity.Leader);
                }
            };
        }
    }
}
