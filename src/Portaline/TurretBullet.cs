/*
 * A turret projectile that moves in a straight line at fixed velocity and trails red particles. It
 * removes itself when it leaves the level, is inside a TurretShotDestroyTrigger, hits a solid,
 * touches a Cube's bullet rectangle, or touches the player if it may deal damage. Hits have side
 * effects: glass takes damage, unfixed tetris blocks are destroyed, and fast horizontal bullets
 * push a cube. Each removal emits three red dust particles.
 */
namespace Celeste.Mod.BelveRel.Portaline;

using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Celestris;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections.Generic;
using System.Linq;

class TurretBullet : Entity {

    Level level;
    Vector2 Speed;
    Sprite sprite;
    Collider physicsHitbox;

    List<TurretShotDestroyTrigger> list_destroy_triggers;

    /// <summary>
    /// Passing false leaves out the PlayerCollider, so the bullet passes through the player without
    /// harm.
    /// </summary>
    public TurretBullet(Vector2 position, Vector2 speed, bool is_can_damage_player = true) : base(position) {
        Speed = speed;

        base.Add(sprite = GFX.SpriteBank.Create("Portal_TurretBullet"));
        sprite.Scale = new Vector2(0.4f, 0.4f);
        base.Collider = physicsHitbox = new Hitbox(4f, 4f, -2f, -2f);

        if (is_can_damage_player) {
            Add(new PlayerCollider(OnPlayer, new Hitbox(4, 4, -2f, -2f)));
        }
    }

    public override void Added(Scene scene) {
        base.Added(scene);
        level = SceneAs<Level>();
        // Triggers are collected once when the bullet is added, so triggers added later are not
        // checked.
        list_destroy_triggers = level.Entities.FindAll<TurretShotDestroyTrigger>();
    }

    public override void Removed(Scene scene) {
        base.Removed(scene);
        for (int i = 0; i < 3; i++) {
            level.ParticlesFG.Emit(ParticleTypes.Dust, Center, Color.Red);
        }
    }

    public override void Update() {
        base.Update();
        // Position advances by speed times frame time; at 240 px/s and 1/60 s that is 4 px per
        // frame.
        X += Speed.X * Engine.DeltaTime;
        Y += Speed.Y * Engine.DeltaTime;

        if (Scene.OnInterval(0.04f)) {
            level.ParticlesFG.Emit(FinalBossShot.P_Trail, Center, Color.Red);
        }

        // The trigger test uses only the bullet's center point, not its hitbox.
        if (!level.IsInBounds(this) || list_destroy_triggers.Exists(t => t.CollidePoint(Center))) {
            RemoveSelf();
            return;
        }


        Platform platform = CollideFirst<Solid>();
        if (platform != null) {
            if (platform is FieldGlass) { (platform as FieldGlass).TakeDamage(0.15f); }
            if (platform is TetrisBlock && !(platform as TetrisBlock).isFixed) { (platform as TetrisBlock).Destroy(); }
            RemoveSelf();
        }

        Cube cube = level.Entities.FindAll<Cube>().FirstOrDefault(t => CollideRect(t.GetRectBullets));
        if (cube != null) {
            // Only bullets faster than 120 px/s horizontally push the cube, by 4 along X in the
            // bullet's direction; slower bullets are simply removed.
            if (Speed.X < -120) { cube.GetSpeed = new Vector2(cube.GetSpeed.X - 4, cube.GetSpeed.Y); }
            if (Speed.X > 120) { cube.GetSpeed = new Vector2(cube.GetSpeed.X + 4, cube.GetSpeed.Y); }
            RemoveSelf();
        }
    }
    private void OnPlayer(Player player) {
        // A player hit costs 0.3 through LifeUI and uses up the bullet.
        LifeUI.GetOrCreateInstance(level).TakeDamage(player, Center, 0.3f);
        RemoveSelf();
    }
}
