// Stand-in for the host game's ChangeRespawnTrigger: entering it moves the session's respawn point to its
// node, or to the room spawn nearest to it.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class ChangeRespawnTrigger : Trigger
    {
        private readonly Vector2? target;

        public ChangeRespawnTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            target = data.FirstNodeNullable(offset);
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);
            Level level = SceneAs<Level>();
            level.Session.RespawnPoint = target ?? level.GetSpawnPoint(Center);
        }
    }
}
