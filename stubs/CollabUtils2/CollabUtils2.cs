// Stand-in for the CollabUtils2 mod: its module session (the lobby-return switch) and the silver berry.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CollabUtils2
{
    public class CollabModule
    {
        public static CollabModule Instance { get; } = new CollabModule();
        public CollabModuleSession Session { get; } = new CollabModuleSession();
    }

    public class CollabModuleSession
    {
        /// <summary>Whether the pause menu may save and return to the lobby.</summary>
        public bool SaveAndReturnToLobbyAllowed { get; set; } = true;
    }
}

namespace Celeste.Mod.CollabUtils2.Entities
{
    /// <summary>A berry that follows the player like a strawberry does once touched; maps place it as CollabUtils2/SilverBerry.</summary>
    [Celeste.Mod.Entities.CustomEntity("CollabUtils2/SilverBerry")]
    public class SilverBerry : Entity
    {
        public Follower Follower;

        public SilverBerry(Celeste.EntityData data, Vector2 offset) : this(data.Position + offset) { }

        public SilverBerry(Vector2 position) : base(position)
        {
            Collider = new Hitbox(14, 14, -7, -7);
            Add(Follower = new Follower());
            Add(new Celeste.PlayerCollider(player => { if (!Follower.HasLeader) player.Leader.GainFollower(Follower); }));
        }
    }
}

namespace CollabUtils2.UI
{
    /// <summary>The mod's UI namespace; this mod imports it and calls nothing in it.</summary>
    public static class UINamespace { }
}
