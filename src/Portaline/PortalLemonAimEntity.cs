/*
 * Gamepad lemon launcher built on the aim base. On the frame the shot button goes down, and only
 * while the player can move, it spends one use from the room's ExplosiveLemonLimiter if there is
 * one. It then throws an ExplosiveLemon along the player's last aim direction. It draws nothing.
 */
using Monocle;
using System.Reflection;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using MonoMod.Utils;
using System;

namespace Celeste.Mod.BelveRel.Portaline;

/// <summary>
/// 这是一个用于手柄的柠檬发射描点。
/// </summary>
internal class PortalLemonAimEntity : PortalAimEntity
{
	/// <summary>
	/// Reads the player's private lastAim field by reflection to get the throw direction.
	/// </summary>
	private static FieldInfo playerLastAim = typeof(Player).GetField("lastAim", BindingFlags.NonPublic | BindingFlags.Instance);
	private ExplosiveLemonLimiter limiter;
	private bool is_btn_pressed_old;

	public PortalLemonAimEntity()
	{

	}
	public override void Awake(Scene scene)
	{
		base.Awake(scene);
		limiter = level.Entities.FindFirst<ExplosiveLemonLimiter>();
	}
	public override void Update()
	{
		// 前置判断
		if (player == null || player.Dead)
		{
			RemoveSelf(); return;
		}

		if (BelveRelModule.Settings.PortalShot.Button.Check && Methods.PlayerCanMove(player) && !is_btn_pressed_old)
		{
			Level level = player.SceneAs<Level>();
			// With no limiter the count check is skipped. A refused count plays an error sound and
			// throws nothing.
			if (limiter != null && !limiter.TryAddValue()) Audio.Play("event:/mitaro/error");
			else if (!level.Entities.FindAll<TalkComponentCustomUI>().Exists(t => t.isPlayerCollide) && !(player.OnGround() && level.Entities.FindAll<Lookout>().Exists(t => Vector2.Distance(t.Center, player.Center) <= 28)))
			{
				Vector2 v = Vector2.Normalize((Vector2)playerLastAim.GetValue(player));
				level.Add(new ExplosiveLemon(player.Center + 8 * v, 150 * v, 280, 48));
			}
		}
		is_btn_pressed_old = BelveRelModule.Settings.PortalShot.Button.Check;
	}
	public override void Render()
	{
	}
}
