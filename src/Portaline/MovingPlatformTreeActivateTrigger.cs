/*
 * On the player's first entry, activates every MovingPlatformTree whose group appears in the
 * configured list, then removes itself.
 */
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("Portal/MovingPlatformTreeActivateTrigger")]
class MovingPlatformTreeActivateTrigger : Trigger
{
	private string group_list;

    public MovingPlatformTreeActivateTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        group_list = data.Attr("groupList", "");
    }

    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        Level level = player.SceneAs<Level>();
        // Commas and semicolons both separate groups, so "a,b;c" gives a, b and c. Names are
        // matched exactly with no trimming. An empty list yields one empty name, which matches
        // only trees whose group is empty.
        foreach (string group in group_list.Replace(',', ';').Split(';'))
        {
            foreach (MovingPlatformTree item in level.Entities.FindAll<MovingPlatformTree>().FindAll(t => t.GetGroup == group))
            {
                item.ActivateImmediately();
            }
        }
        RemoveSelf();
    }
}
