/*
 * Marks a collectible bird as caught when the player enters, optionally only while a session flag
 * is set. On Awake it removes itself if the session flag for its index is already set. Otherwise
 * it uses a BirdNPC within 16 pixels of its center, or spawns one 4 pixels below the center. On
 * entry it activates every BirdSign and BirdSignFinal with the same index, sets that flag, records
 * the index once in save data, where BirdCawTrigger reads it, and notifies the statistics UI when
 * one exists.
 */
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using System;
using System.Linq;
using Celeste.Mod.BelveRel.Portaline;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("Portal/BirdCatchTrigger")]
class BirdCatchTrigger : Trigger
{
    private BirdNPC bird;
    private int id;
    private string flag_only;
    private bool is_bird_catched;
    private bool is_bird_created;
    public BirdCatchTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        id = data.Int("birdIndex", 0);
        flag_only = data.Attr("flagOnly", "");
    }
    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        Level level = scene as Level;

        // The flag name pads the index to four digits, e.g. index 7 gives "belverelCatchBird0007";
        // the same format is written in OnEnter, so both must change together.
        if (level.Session.GetFlag("belverelCatchBird" + id.ToString("0000")))
        {
            RemoveSelf();
        }
        else
        {
            // Takes the first bird whose center is at most 16 pixels from the trigger's center, so
            // a bird placed on the trigger is used instead of spawning a second one.
            bird = level.Entities.FindAll<BirdNPC>().FirstOrDefault((BirdNPC t) => Vector2.Distance(Center, t.Center) <= 16f);
            if (bird == null)
            {
                level.Add(bird = new BirdNPC(Center + new Vector2(0f, 4f), BirdNPC.Modes.None));
                is_bird_created = true;
                
            }
        }
    }
    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        if (!is_bird_catched)
        {
            if (flag_only == "" || player.SceneAs<Level>().Session.GetFlag(flag_only))
            {
                // Only a bird this trigger spawned is sent flying; a bird that was already in the
                // level stays where it is.
                if (bird != null && is_bird_created)
                {
                    bird.SetMode(BirdNPC.Modes.FlyAway);
                }
                Level level = player.SceneAs<Level>();
                foreach (BirdSign item in level.Entities.FindAll<BirdSign>().FindAll(t => t.GetBirdIndex == id))
                {
                    item.Activate();
                }
                foreach (BirdSignFinal item in level.Entities.FindAll<BirdSignFinal>().FindAll(t => t.GetBirdIndex == id))
                {
                    item.Activate();
                }
                // is_bird_catched blocks repeat catches while this instance lives; the session
                // flag set next makes Awake remove the trigger when the room loads again.
                is_bird_catched = true;
                level.Session.SetFlag("belverelCatchBird" + id.ToString("0000"), true);

                // The Contains check keeps each index in the save list at most once, even when the
                // trigger fires again in a new session.
                if (!BelveRelModule.Instance.SaveData.PortalCollectedBirdIndexes.Contains(id))
                {
                    BelveRelModule.Instance.SaveData.PortalCollectedBirdIndexes.Add(id);
                }
                if (PortalStatisticUI.Instance != null)
                {
                    PortalStatisticUI.Instance.CatchBird(id);
                }
            }
        }
    }
    public override void OnStay(Player player)
    {
        base.OnStay(player);
        if (PortalStatisticUI.Instance != null)
        {
            // Runs every frame the player stays inside, so the bird info is shown again each
            // frame, not only on entry.
            PortalStatisticUI.Instance.ShowBirdInfo(12f);
        }
    }
}
