/*
 * Makes a LightningBreakerBox variant that costs a stored dash and knocks out tagged turrets.
 * Static hooks on the base class are added on the first Awake. The dash hook refuses the hit when
 * no stored dashes remain and otherwise spends one. The break hook runs the base break, then
 * deactivates turrets and removes EyeAliens with the matching tag. It re-patterns the remaining
 * active turrets and, in final battle phase 2, advances the goal.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod;
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel.Celestris;

[CustomEntity("BelveRel/TurretBreakerBox")]
internal class TurretBreakerBox : LightningBreakerBox
{
    private Level level;

    private string tag_destroy;
    private string pattern_set;

    /// <summary>
    /// Static, so the hooks are added only once no matter how many boxes load.
    /// </summary>
    private static bool is_loaded;

    public TurretBreakerBox(EntityData data, Vector2 offset) : base(data, offset)
    {
        tag_destroy = data.Attr("turretDestroyTag", "");
        pattern_set = data.Attr("patternSet", "");
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);

        level = scene as Level;

        if (!is_loaded)
        {
            Load();
            is_loaded = true;
        }
    }

    public void Break()
    {
        var turrets = level.Entities.FindAll<EyeTurret>();
        foreach (EyeTurret turret in turrets.FindAll(t => t.GetTag == tag_destroy))
        {
            turret.Deactivate();
        }

        foreach (EyeAlien alien in level.Entities.FindAll<EyeAlien>().FindAll(t => t.GetTag == tag_destroy))
        {
            alien.RemoveSelf();
        }

        if (pattern_set != "")
        {
            // The remaining active turrets are those without the destroy tag; the deactivated ones
            // are left out.
            List<EyeTurret> active_turrets = turrets.FindAll(t => t.isActive && t.GetTag != tag_destroy);
            // #CNTTURRETS becomes 5 minus the current goal as two digits, using the goal before
            // this break adds to it. For example, goal 2 gives "03".
            string new_pattern = pattern_set.Replace("#CNTTURRETS", (5 - (int)GameController.GetGoalCurrent()).ToString("00"));
            for (int i = 0; i < active_turrets.Count; ++i)
                active_turrets[i].SetPattern(new_pattern, 0, true, i);
        }

        if (GameController.GoalType() == GoalEnum.FinalBattlePhase2)
        {
            GameController.AddGoalCurrent(1, true);
        }
    }



    public static void Load()
    {
        On.Celeste.LightningBreakerBox.Dashed += onLightningBreakerBoxDashed;
        On.Celeste.LightningBreakerBox.Break += onLightningBreakerBoxBreak;
    }

    public static void Unload()
    {
        On.Celeste.LightningBreakerBox.Dashed -= onLightningBreakerBoxDashed;
        On.Celeste.LightningBreakerBox.Break -= onLightningBreakerBoxBreak;
    }

    private static DashCollisionResults onLightningBreakerBoxDashed(On.Celeste.LightningBreakerBox.orig_Dashed orig, LightningBreakerBox self, Player player, Vector2 direction)
    {
        // The hooks run for every LightningBreakerBox, but only this subclass is changed.
        if (self is TurretBreakerBox turret_breaker)
        {
            // With no stored dashes, an error sound plays and a normal collision is returned, so
            // the base dash handling does not run.
            if (!DashRefillBlockDestroy.HasDashes())
            {
                Audio.Play("event:/mitaro/error");
                return DashCollisionResults.NormalCollision;
            }

            DashRefillBlockDestroy.DecreaseDashCount(1);

            return orig(self, player, direction);
        }
        else return orig(self, player, direction);
    }

    private static void onLightningBreakerBoxBreak(On.Celeste.LightningBreakerBox.orig_Break orig, LightningBreakerBox self)
    {
        // The base break runs first, then the turret effects.
        orig(self);
        if (self is TurretBreakerBox turret_breaker)
        {
            turret_breaker.Break();
        }
    }
}
