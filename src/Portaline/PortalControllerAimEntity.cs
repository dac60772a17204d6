/*
 * Gamepad or keyboard portal aiming. An arrow drawn around the player turns toward one of eight
 * input directions. Holding the shot button captures the aim and slows time, and once the player
 * is on the ground it also locks the player. Releasing the button fires along the arrow and undoes
 * both. Each frame the aim line is traced so Render can draw guide dots and the portal marker.
 */
using System;
using System.Linq;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using static Celeste.Mod.BelveRel.Portaline.PortalController;

namespace Celeste.Mod.BelveRel.Portaline;

/// <summary>
/// 这是一个用于手柄的瞄准描点。
/// </summary>
internal class PortalControllerAimEntity : PortalAimEntity
{
	private MTexture texture_aim;
	private VirtualButton button;
	private MouseAction mouse_action;
	private float angle_aim;
	/// <summary>
	/// 是否已经按住键开始控制
	/// </summary>
	private bool is_captured;
	private bool is_move_blocked;
	private TimeRateModifier timeRateModifier;

	public PortalControllerAimEntity()
	{
		texture_aim = GFX.Gui["Evidence02/portal/joystickAim"];
		mouse_action = WeaponController.GetMouseAction(true);
		color_aim = mouse_action == MouseAction.PortalRed ? Color.OrangeRed : Color.RoyalBlue;
		button = BelveRelModule.Settings.PortalShot.Button;
		Add(timeRateModifier = new TimeRateModifier(0.1f, false));
	}
	public override void Removed(Scene scene)
	{
		base.Removed(scene);
		// Turned off on removal so neither the slow motion nor the player lock taken while aiming
		// can outlive the entity.
		timeRateModifier.Enabled = false;
		if (is_move_blocked){
			Methods.PlayerLock(player, false);
		}
	}
	public override void Update(){
		// 前置判断
		if (player == null || player.Dead){
			RemoveSelf(); return;
		}
		if (timer_color > 0){
			timer_color -= Engine.DeltaTime;
			// The blend factor falls from 1 right after a shot to about 0.4 as timer_color runs
			// out, then stops changing.
			color_aim = Methods.GetColorBetween(Color.White, color_portal,
				(0.4f + 0.6f * timer_color / timer_color_max)
			);
		}

		// Capture starts if the shot button shares no binding with Talk on the active device. It
		// also starts if no talk prompt touches the player and the player is not standing within
		// 28 px of a lookout.
		if (!is_captured && button.Check &&
			(
				(
					!(Input.Gamepad > 0 && Input.Talk.Binding.Controller.Intersect(button.Binding.Controller).Count() > 0) &&
					!(Input.Gamepad == 0 && Input.Talk.Binding.Keyboard.Intersect(button.Binding.Keyboard).Count() > 0)
				)  ||
				(
					!level.Entities.FindAll<TalkComponentCustomUI>().Exists(t => t.isPlayerCollide) &&
					!(player.OnGround() && level.Entities.FindAll<Lookout>().Exists(t => Vector2.Distance(t.Center, player.Center) <= 28))
				)
			)
		){
			is_captured = true;
			timeRateModifier.Enabled = true;
		}
		if (is_captured && !is_move_blocked && player != null && player.OnGround()){
			is_move_blocked = true;
			Methods.PlayerLock(player, true);
		}

		// 手柄模拟
		if (!is_locked) {
			if (Input.Aim.Value.Length() > 0) {
				// Math.Sign cuts each axis to -1, 0 or 1, so any nonzero input lands in one of the
				// eight cases below.
				float angle_value = 0, dx = Math.Sign(Input.Aim.Value.X),
					dy = Math.Sign(Input.Aim.Value.Y);
				// 上侧
				if (dy < -0.9 && dx == 0) angle_value = -(float)Math.PI / 2;
				// 右侧
				if (dy == 0 && dx > 0.9) angle_value = 0;
				// 下侧
				if (dy > 0.9 && dx == 0) angle_value = (float)Math.PI / 2;
				// 左侧
				if (dy == 0 && dx < -0.9) angle_value = (float)Math.PI;
				// 左上侧
				if (dy < -0.9 && dx < -0.9) angle_value = -(float)Math.PI * 3 / 4;
				// 右上侧
				if (dy < -0.9 && dx > 0.9) angle_value = -(float)Math.PI / 4;
				// 右下侧
				if (dy > 0.9 && dx > 0.9) angle_value = (float)Math.PI / 4;
				// 左下侧
				if (dy > 0.9 && dx < -0.9) angle_value = (float)Math.PI * 3 / 4;
				// Shifts angle_aim by a full turn to lie within pi of the target, so the turn
				// takes the short way. For example, an aim of 3 heading to -3π/4 becomes about
				// -3.28 and then rises toward -2.36.
				if (angle_aim < angle_value - Math.PI) angle_aim += (float)Math.PI * 2;
				if (angle_aim > angle_value + Math.PI) angle_aim -= (float)Math.PI * 2;
				if (!is_captured)
				{
					// Free aim eases in: each frame closes 16·dt of the gap, about 27% at 60 fps.
					angle_aim += 16 * Engine.DeltaTime * (angle_value - angle_aim);
				}
				else
				{
					// Captured aim turns at a fixed 1.4 rad per step unit, divided by
					// EffectiveTimeRate so the turn speed holds while time is slowed. It snaps to
					// the target once within one step.
					if (Math.Abs(angle_value - angle_aim) <= 1.4f * Engine.DeltaTime / Engine.EffectiveTimeRate) angle_aim = angle_value;
					else angle_aim += 1.4f * Engine.DeltaTime * Math.Sign(angle_value - angle_aim) / Engine.EffectiveTimeRate;
				}
			}
		}
		CheckCollidePoint(
			(float)Math.Cos(angle_aim),
			(float)Math.Sin(angle_aim)
		);

		// A locked aim does not fire on release.
		if (is_captured && !is_locked && !button.Check){
			is_captured = false;
			if (is_move_blocked){
				is_move_blocked = false;
				Methods.PlayerLock(player, false);
			}
			timeRateModifier.Enabled = false;
			ShootBullet(Calc.AngleToVector(angle_aim, 1f), mouse_action);
		}

		// C键切换开火颜色
		if (BelveRelModule.Settings.PortalColorSwitch.Pressed)
		{
			// Passes false when the current action is the primary one, which gives the other
			// action, and true otherwise, so each press toggles.
			mouse_action = WeaponController.GetMouseAction(mouse_action != WeaponController.GetMouseAction(true));
			color_portal = (mouse_action == MouseAction.PortalBlue) ? Color.RoyalBlue : Color.OrangeRed;
			color_aim = color_portal;
		}
	}
	public override void Render()
	{
		base.Render();
		if (player != null)
		{
			texture_aim.Draw(player.Center, new Vector2(texture_aim.Width / 2, texture_aim.Height / 2), color_aim * (is_captured ? 0.65f : 0.25f), 1, angle_aim);
		}
		if (is_captured) {
			Vector2 v = Calc.AngleToVector(angle_aim, 1f);
			// 参考线的长度；由碰撞点计算得到
			int line_count = (int)(collide_point - player.Center).Length() / 8;
			for (int i = 0; i < line_count; i ++)
			{
				Draw.Rect(player.Center.X + 8 * i * v.X - 1, player.Center.Y + 8 * i * v.Y - 1, 2, 2,
					color_aim * 0.6f);
			}
		}
		if (collide_result == BulletCollideResult.CreatePortal){
			// Draws a triangle with its tip 8 px along the portal direction and its base 8 px
			// either side across it, plus a 4 px square at the portal center.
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
