/*
 * Shared base for the portal aim entities. It takes the level and player in Added, traces where a
 * shot from the player's center would land, and fires bullets. CheckCollidePoint fills
 * collide_point, collide_result and the portal fields that subclasses draw in Render. ShootBullet
 * starts a color flash that subclasses fade out through timer_color. The controller and mouse
 * subclasses skip aiming while Lock has set is_locked.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline;

/// <summary>
/// Mouse control and a keyboard control have identical bullet firing. This is an abstract class.
/// <br/>
/// 鼠标控制和键盘控制有完全相同的子弹发射情况。这是个抽象类。
/// </summary>
internal abstract class PortalAimEntity : Entity
{
	protected const float BULLET_SPEED = 360f;
	protected Level level;
	protected Player player;
	protected Color color_aim;
	protected Color color_portal;
	/// <summary>
	/// 方向
	/// </summary>
	protected DirectionEnum portal_direction;
	/// <summary>
	/// 子弹发射到碰撞到某物体或者边界时的情况
	/// </summary>
	protected BulletCollideResult collide_result;
	/// <summary>
	/// 子弹发射到碰撞到某物体或者边界的坐标
	/// </summary>
	protected Vector2 collide_point;
	/// <summary>
	/// 显示传送门中心坐标
	/// </summary>
	protected Vector2 portal_center;
	/// <summary>
	/// 创建传送门物体的中心坐标；注意它的坐标和传送门中心坐标相差半个物体
	/// </summary>
	protected Vector2 portal_entity_center;

	protected float timer_color;
	protected float timer_color_max;
	protected bool is_locked;

	public PortalAimEntity()
	{
		// Very low depth so the aim marks draw over nearly all level entities.
		Depth = -9999999;
		timer_color_max = 0.34f;
		color_aim = Color.White;
	}
	public override void Added(Scene scene)
	{
		base.Added(scene);
		level = scene as Level;
		player = level.Tracker.GetEntity<Player>();
	}
	public override void Awake(Scene scene)
	{
		base.Awake(scene);
	}
	protected void CheckCollidePoint(float dx, float dy){
		// Each step matches one frame of bullet travel: at 60 fps a unit direction moves about 6
		// px per step.
		dx *= BULLET_SPEED * Engine.DeltaTime; dy *= BULLET_SPEED * Engine.DeltaTime;
		
		// 计算碰撞点位置
		collide_point = player.Center;
		collide_result = BulletCollideResult.Nothing;
		while(collide_result == BulletCollideResult.Nothing){
			// X and Y move separately, so the hit reports whether a horizontal or a vertical step
			// entered the solid, passed as the true/false flag.
			collide_point.X += dx;
			Solid solid_entity = level.CollideFirst<Solid>(collide_point);
			if (solid_entity != null){
				collide_result = PortalController.GetBulletCollisionResult(level,
					solid_entity, true, 
					collide_point, new Vector2(dx, dy), false, true,
					out portal_entity_center, out portal_center, out portal_direction
				); break;
			}
			collide_point.Y += dy;
			solid_entity = level.CollideFirst<Solid>(collide_point);
			if (solid_entity != null){
				collide_result = PortalController.GetBulletCollisionResult(level,
					solid_entity, false, 
					collide_point, new Vector2(dx, dy), false, true,
					out portal_entity_center, out portal_center, out portal_direction
				); break;
			}
			// If no solid is hit, the trace ends at the level bounds and collide_result stays
			// Nothing.
			if (!level.IsInBounds(collide_point)) break;
		}
	}
	public void ShootBullet(Vector2 speed_norm, MouseAction ma){
		bool is_blue = ma == MouseAction.PortalBlue;
		// Restarts the 0.34 s flash that subclasses fade from the portal color.
		timer_color = timer_color_max;
		color_portal = is_blue ? Color.RoyalBlue : Color.OrangeRed;
		color_aim = color_portal;

		Audio.Play(is_blue ? "event:/portal/portals/shootBlue" : "event:/portal/portals/shootRed");
		level.Add(new PortalBullet(player.Center, BULLET_SPEED * speed_norm, is_blue));
	}
	public void Lock(bool value = true){
		is_locked = value;
	}
}
