/*
 * Mouse portal aiming. Each frame, unless locked, it aims from the player's center to the cursor,
 * traces the shot with CheckCollidePoint and fires on a click. Render draws a red crosshair at the
 * cursor and guide dots up to the traced hit. Where a portal would be created, it also draws the
 * same triangle marker as the gamepad aim.
 */
using Microsoft.Xna.Framework;
using Monocle;
using static Celeste.Mod.BelveRel.Portaline.PortalController;

namespace Celeste.Mod.BelveRel.Portaline;

/// <summary>
/// 这是一个用于鼠标的瞄准描点。
/// </summary>
internal class PortalMouseAimEntity : PortalAimEntity
{
	private Vector2 mouse_point;
	private Vector2 to_mouse;
	public PortalMouseAimEntity()
	{

	}
	public override void Update(){
		// 前置判断
		if (player == null || player.Dead){
			RemoveSelf(); return;
		}
		if (timer_color > 0){
			timer_color -= Engine.DeltaTime;
			color_aim = Methods.GetColorBetween(Color.White, color_portal,
				(0.4f + 0.6f * timer_color / timer_color_max)
			);
		}

		// While locked, mouse_point, to_mouse and the trace keep their last values, so Render
		// keeps drawing the frozen aim.
		if (!is_locked){
			mouse_point = Methods.GetMousePoint(level);
			to_mouse = Vector2.Normalize(mouse_point - player.Center);
			
			CheckCollidePoint(to_mouse.X, to_mouse.Y);
			
			if (MInput.Mouse.PressedLeftButton || MInput.Mouse.PressedRightButton)
			{
				// A left click takes the primary action. A right click counts only when the left
				// gave Nothing, so pressing both in one frame uses the left.
				MouseAction ma = MouseAction.Nothing;
				if (MInput.Mouse.PressedLeftButton){
					ma = WeaponController.GetMouseAction(true);
				}
				if (MInput.Mouse.PressedRightButton && ma == MouseAction.Nothing){
					ma = WeaponController.GetMouseAction(false);
				}
				if (ma != MouseAction.Nothing){
					ShootBullet(to_mouse, ma);
				}
			}
		}

	}
	public override void Render(){
		base.Render();
		// The crosshair is a dot at the cursor with four more 4 px above, below, left and right.
		Draw.Rect(mouse_point, 2, 2, Color.Red);
		Draw.Rect(mouse_point.X, mouse_point.Y - 4, 2, 2, Color.Red);
		Draw.Rect(mouse_point.X, mouse_point.Y + 4, 2, 2, Color.Red);
		Draw.Rect(mouse_point.X - 4, mouse_point.Y, 2, 2, Color.Red);
		Draw.Rect(mouse_point.X + 4, mouse_point.Y, 2, 2, Color.Red);
		// 参考线的长度；由碰撞点计算得到
		int line_count = (int)(collide_point - player.Center).Length() / 8;
		for (int i = 0; i < line_count; i ++)
		{
			Draw.Rect(player.Center.X + 8 * i * to_mouse.X - 1, player.Center.Y + 8 * i * to_mouse.Y - 1, 2, 2,
				color_aim * 0.6f);
		}
		if (collide_result == BulletCollideResult.CreatePortal){
			Vector2 v = GetVectorFromDirection(portal_direction);
			Draw.Line(
				portal_center.X + 8 * v.X, portal_center.Y + 8 * v.Y,
				portal_center.X + 8 * v.Y, portal_center.Y + 8 * -v.X, color_aim
			);
			Draw.Line(
				portal_center.X + 8 * v.X, portal_center.Y + 8 * v.Y,
				portal_center.X - 8 * v.Y, portal_center.Y + 8 * v.X, color_aim
			);
			Draw.Line(
				portal_center.X - 8 * v.Y, portal_center.Y + 8 * v.X,
				portal_center.X + 8 * v.Y, portal_center.Y + 8 * -v.X, color_aim
			);
			Draw.Rect(portal_center.X - 2, portal_center.Y - 2, 4, 4, color_aim);
		}
	}
}
