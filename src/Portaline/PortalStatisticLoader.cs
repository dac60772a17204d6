/*
 * Resets the statistics display. When added to the scene, it removes any existing statistics UI.
 * On Awake it loads the area's statistics, adds a fresh UI and removes itself.
 */
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("Portal/StatisticLoader")]
class PortalStatisticLoader : Entity
{

    public override void Added(Scene scene)
    {
        base.Added(scene);

        foreach (var ui in (scene as Level).Entities.FindAll<PortalStatisticUI>())
            ui.RemoveSelf();
    }
    public override void Awake(Scene scene)
    {
        base.Awake(scene);

        Level level = scene as Level;

        PortalStatisticController.LoadFromSession(level.Session);

        level.Add(new PortalStatisticUI());

        RemoveSelf();
    }
}
