/*
 * Drops a mirrored sprite onto the player and kills them when it lands. dy starts at minus the
 * given height and rises 400 px/s, so the default 240 lands after 0.6 s. Render draws the sprite
 * above the player, offset by dy.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.Meta;
using Celeste.Mod.UI;
using Celeste.Mod;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using MonoMod.Utils;

namespace Celeste.Mod.BelveRel {
	internal class DebtGameoverEntity : Entity {

		private Player player;
		private MTexture texture;
		private float dy;
		private bool is_player_dead;

		public DebtGameoverEntity(int dy = 240) {
			texture = GFX.Game["characters/oldlady/quotes15"];
			Depth = -9999999;
			this.dy = -dy;
		}

		public override void Awake(Scene scene) {
			base.Awake(scene);
			player = scene.Tracker.GetEntity<Player>();
		}

		public override void Update() {
			base.Update();
			if (dy<0 && !is_player_dead) {
				dy += 400f * Engine.DeltaTime;
				if (player==null) { 
					Level l = SceneAs<Level>();
					this.player = l.Tracker.GetEntity<Player>();
				}
				// Death is tried only once dy reaches 0.
				if (dy>=0 && Methods.PlayerDieWithChecks(this.player, Vector2.One)) {
					dy = 0;
					is_player_dead = true;
				}
			}
		}

		public override void Render() {
			base.Render();
			if (player!=null)
				texture.DrawCentered(player.Center + new Vector2(12, -18 + dy), Color.White, new Vector2(-1f, 1f));
		}
	}
}
