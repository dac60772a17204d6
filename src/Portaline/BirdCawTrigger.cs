/*
 * Plays a bird squawk once, the first time the player enters, then removes itself. On Awake it
 * removes itself if the bird with its index is already in the save data's collected list, which
 * BirdCatchTrigger fills. It also removes itself if a flagOnly is given and that session flag is
 * not set.
 */
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using System;
using System.Linq;
using Celeste.Mod.BelveRel.Portaline;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("Portal/BirdCawTrigger")]
class BirdCawTrigger : Trigger
{
    private int id;
    private string flag_only;
    private bool is_bird_catched;
    public BirdCawTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        id = data.Int("birdIndex", 0);
        flag_only = data.Attr("flagOnly", "");
    }
    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        is_bird_catched = BelveRelModule.Instance.SaveData.PortalCollectedBirdIndexes.Contains(id);
        if (is_bird_catched || flag_only != "" && !(scene as Level).Session.GetFlag(flag_only))
        {
            RemoveSelf();
        }
    }
    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        Audio.Play("event:/game/general/bird_squawk");
        RemoveSelf();
    }
}
