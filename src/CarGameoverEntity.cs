/*
 * Shows a full-screen game-over card and then kills the player. After 0.2 s (ttl falling below
 * 1.4) it covers the HUD in clr with a tripled image. Once ttl passes 0, it retries the kill each
 * frame until PlayerDieWithChecks reports success.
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
	internal class CarGameoverEntity : Entity {

		private Player player;
		private Color clr;
		private float ttl;
		private bool is_gameover_show;
		private bool is_player_dead;

		public CarGameoverEntity(Color clr, float ttl = 1.6f) {
			Tag = Tags.HUD;
			Depth = -9999999;
			this.clr = clr;
			this.ttl = ttl;
		}

		public override void Awake(Scene scene) {
			base.Awake(scene);
			Audio.Play("event:/mitaro/gameover_yeah");
		}

		public override void Update() {
			base.Update();
			ttl -= Engine.DeltaTime;
			// The show delay is ttl minus 1.4, so a ttl under 1.4 shows the card on the first
			// update.
			if (!is_gameover_show && ttl<1.4f) {
				is_gameover_show = true;
			}
			if (ttl<0 && !is_player_dead) {
				if (this.player==null) { 
					Level l = SceneAs<Level>();
					this.player = l.Tracker.GetEntity<Player>();
				}
				if (Methods.PlayerDieWithChecks(this.player, Vector2.One)) {
					is_player_dead = true;
				}
			}
		}

		public override void Render() {
			base.Render();
			if (is_gameover_show) {
				Draw.Rect(new Rectangle(0,0,1920,1080), clr);
				GFX.Gui["Evidence02/dance/gameOverYeah"].DrawCentered(new Vector2(1920 / 2, 1080 / 2), Color.White, 3f);
			}
		}
	}
}
