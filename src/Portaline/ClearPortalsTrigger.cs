/*
 * When the player enters, destroys the player's portals and, unless destroyBullets is false,
 * removes every PortalBullet in the level. Each bullet leaves two dust particles at the trigger's
 * center, royal blue or orange-red by its portal color. By default it works once and then removes
 * itself.
 */
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("Portal/ClearPortalsTrigger")]
class ClearPortalsTrigger : Trigger
{
    private Level level;
    private bool oneUse;
	private bool is_destroy_bullets;
    public ClearPortalsTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        oneUse = data.Bool("oneUse", true);
        is_destroy_bullets = data.Bool("destroyBullets", true);
    }
	public override void Added(Scene scene)
	{
		base.Added(scene);
		level = scene as Level;
	}
    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        // Portals are cleared on every entry; only bullet removal depends on the destroyBullets
        // setting.
        PortalController.DestroyPlayerPortals(true);
		if (is_destroy_bullets)
		{
			foreach (PortalBullet entity in level.Entities.FindAll<PortalBullet>())
			{
				entity.RemoveSelf();
				for (int i = 0; i < 2; i++)
				{
					// The particles appear at the trigger's center, not where the bullet was.
					level.ParticlesFG.Emit(ParticleTypes.Dust, Center, entity.isBluePortal ? Color.RoyalBlue : Color.OrangeRed);
				}
			}
		}
		if (oneUse)
        {
            RemoveSelf();
        }
    }
}
