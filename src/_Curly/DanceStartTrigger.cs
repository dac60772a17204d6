/*
 * Starts the dance when the player enters the trigger. Outside practice mode, pausing is locked.
 * The level's first silver berry is removed unless it is being carried outside practice mode. The
 * first dance controller is activated, and the trigger removes itself so it fires once.
 */
using Celeste.Mod.CollabUtils2.Entities;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel._Curly
{
    [CustomEntity("BelveRel/DanceStartTrigger")]
    internal class DanceStartTrigger : Trigger
    {
        public DanceStartTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);

            bool practiceMode = base.SceneAs<Level>().Session.GetFlag("curlyBraceDancePracticeMode");
            if (!practiceMode)
            {
                base.SceneAs<Level>().PauseLock = true;
            }

            SilverBerry silver = SceneAs<Level>().Entities.FindFirst<SilverBerry>();
            if (silver != null)
            {
                // In practice mode the berry goes even when carried; otherwise a carried berry
                // stays with the player.
                if (practiceMode || silver.Follower.Leader == null)
                {
                    // Only this berry leaves the leader before it is removed.
                    silver.Follower.Leader?.LoseFollower(silver.Follower);
                    silver.RemoveSelf();
                }
            }

            DanceControllerEntity controller = player.SceneAs<Level>().Entities.FindFirst<DanceControllerEntity>();
            controller?.Activate();

            RemoveSelf();
        }
    }
}
