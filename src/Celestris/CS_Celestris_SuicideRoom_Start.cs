/*
 * Runs the entry cutscene of the Celestris room and either lets the player stay or sends them out.
 * The constructor checks a save-data completion flag once. OnBegin pauses the game state and locks
 * the player, then the coroutine freezes the figure generators and falling figures and removes
 * lightning and boss shots. If the flag is set, OnEnd re-enables turrets, generators and figures
 * and resumes normal play. If it is not set, OnEnd moves the player to room b-00 at the end of the
 * frame.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.BelveRel.Celestris;

internal class CS_Celestris_SuicideRoom_Start : CutsceneEntity
{
    private Player player;
    private bool is_can_pass;

    public CS_Celestris_SuicideRoom_Start(Player player) : base(true, false)
    {
        this.player = player;

        // Read once at construction, so a flag gained while the cutscene runs does not change the
        // outcome.
        is_can_pass = BelveRelModule.Instance.SaveData.CelestrisCompletionFlags.Contains("CC_Celestris_Found12Keys");
    }

    public override void OnBegin(Level level)
    {
        // The figure generator's Update returns while the state is not Normal, so no new figures
        // spawn during the dialogue.
        GameController.SetGameState(GameStateEnum.Paused);

        player.PlayerLock(true);

        Add(new Coroutine(Cutscene(level), true));
    }

    private IEnumerator Cutscene(Level level)
    {
        foreach (CelestrisFigureGenerator cfg in level.Entities.FindAll<CelestrisFigureGenerator>())
        {
            cfg.Active = false;
        }

        foreach (TetrisFigure fig in level.Entities.FindAll<TetrisFigure>())
        {
            fig.Active = false;
        }

        foreach (Lightning l in level.Entities.FindAll<Lightning>())
        {
            l.RemoveSelf();
        }

        foreach (BossShot shot in level.Entities.FindAll<BossShot>())
        {
            shot.RemoveSelf();
        }

        if (is_can_pass)
        {
            // The session flag is set in OnEnd on the pass branch, so the entry dialogue plays at
            // most once per session.
            if (!level.Session.GetFlag("CC_Celestris_SuicidalDialog"))
                yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_SUICIDE_ROOM_ENTER");
        }
        else
        {
            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_SUICIDE_ROOM_KICKOUT");
        }

        base.EndCutscene(level, true);
    }

    public override void OnEnd(Level level)
    {
        if (is_can_pass)
        {
            List<EyeTurret> turrets = level.Entities.FindAll<EyeTurret>();
            // Activate(true) is called on each turret in the room.
            for (int i = 0; i < turrets.Count; i++)
                turrets[i].Activate(true);

            foreach (CelestrisFigureGenerator cfg in level.Entities.FindAll<CelestrisFigureGenerator>())
                cfg.Active = true;

            foreach (TetrisFigure fig in level.Entities.FindAll<TetrisFigure>())
                fig.Active = true;

            player.PlayerLock(false);
            GameController.SetGameState(GameStateEnum.Normal);
            level.Session.SetFlag("CC_Celestris_SuicidalDialog");
            return;
        }

        // The room swap is deferred to the end of the frame so the level is not unloaded in the
        // middle of the current update.
        level.OnEndOfFrame += () =>
        {
            // Strawberries following the old player are stored before the unload. They are then
            // handed to the new Player that the tracker finds after LoadLevel.
            Leader.StoreStrawberries(player.Leader);
            level.Remove(player);
            level.UnloadLevel();
            level.Session.Dreaming = false;
            level.Session.Level = "b-00";
            Leader.RestoreStrawberries(player.Leader);
            level.Session.RespawnPoint = level.GetSpawnPoint(Vector2.Zero);
            player.PlayerLock(false);
            level.LoadLevel(Player.IntroTypes.WakeUp, false);
            Leader.RestoreStrawberries(level.Tracker.GetEntity<Player>().Leader);
        };
    }
}
