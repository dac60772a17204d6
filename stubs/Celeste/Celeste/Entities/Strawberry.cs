// Stand-in for the host game's Strawberry: touched, it follows the player; once the player stands on
// the ground (golden berries excepted) OnCollect runs through its hook chain and records it in the session.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    /// <summary>
    /// Winged is stored but never used, and collection happens on the first grounded frame, whereas
    /// in the game a winged berry flies off when the player dashes and berries wait a moment on the
    /// ground before collecting.
    /// </summary>
    [Tracked]
    public class Strawberry : Entity
    {
        public EntityID ID;
        public bool Golden;
        public bool Winged;
        public bool Moon;
        public Follower Follower;
        private Sprite sprite;
        private bool collected;

        public Strawberry(EntityData data, Vector2 offset, EntityID gid) : base(data.Position + offset)
        {
            ID = gid;
            Golden = data.Name == "goldenBerry";
            Winged = data.Bool("winged");
            Moon = data.Bool("moon");
            Collider = new Hitbox(14, 14, -7, -7);
            Add(new PlayerCollider(OnPlayer));
            Add(Follower = new Follower(ID));
            Add(sprite = GFX.SpriteBank.Create(Moon ? "moonberry" : Golden ? "goldberry" : "strawberry"));
        }

        private void OnPlayer(Player player)
        {
            if (collected || Follower.HasLeader) return;
            Audio.Play("event:/game/general/strawberry_touch", Position);
            player.Leader.GainFollower(Follower);
        }

        public override void Update()
        {
            base.Update();
            if (!collected && !Golden && Follower.Leader?.Entity is Player player && player.OnGround()) OnCollect();
        }

        public void OnCollect() => On.Celeste.Strawberry.OnCollect_Invoke(this);

        internal void orig_OnCollect()
        {
            if (collected) return;
            collected = true;
            Follower.Leader?.LoseFollower(Follower);
            Level level = SceneAs<Level>();
            if (level != null)
            {
                level.Session.Strawberries.Add(ID);
                level.Session.DoNotLoad.Add(ID);
            }
            Audio.Play("event:/game/general/strawberry_get", Position);
            RemoveSelf();
        }
    }
}
