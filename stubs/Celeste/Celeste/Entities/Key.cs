// Stand-in for the host game's Key: touched, OnPlayer runs through its hook chain; the key is recorded
// in the session and follows the player.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class Key : Entity
    {
        public EntityID ID;
        public Follower Follower;
        private Sprite sprite;

        public Key(Vector2 position, EntityID id) : base(position)
        {
            ID = id;
            Collider = new Hitbox(12, 12, -6, -6);
            Add(new PlayerCollider(OnPlayer));
            Add(Follower = new Follower(id));
            Add(sprite = GFX.SpriteBank.Create("key"));
        }

        public Key(EntityData data, Vector2 offset, EntityID id) : this(data.Position + offset, id) { }

        public void OnPlayer(Player player) => On.Celeste.Key.OnPlayer_Invoke(this, player);

        internal void orig_OnPlayer(Player player)
        {
            Collidable = false;
            Level level = SceneAs<Level>();
            level?.Session.Keys.Add(ID);
            level?.Session.DoNotLoad.Add(ID);
            Audio.Play("event:/game/general/key_get", Position);
            player.Leader.GainFollower(Follower);
        }
    }
}
