/*
 * Plays a black-and-white video from a text file as a grid of Lightning cells, kept in step with a
 * music event. Awake parses every frame into timed CustomVideoSnapshot objects and builds one
 * Lightning per cell. Activate starts the song and DanceCoroutine. Update keeps dance_time as
 * wall-clock seconds since dt_start. Each frame the coroutine applies the latest snapshot that is
 * due.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod.BelveRel.Celestris;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using MonoMod;
using MonoMod.Utils;

namespace Celeste.Mod.BelveRel {
	[CustomEntity("BelveRel/BadAppleController")]
	class BadAppleController : Entity {

		private Level level;
		private DateTime dt_start;
		private DateTime dt_pause;
		private List<CustomVideoSnapshot> list_snapshots;
		private Lightning[,] mass_pixels;
		private bool[,] mass_bunny_states;
		private int w;
		private int h;
		private float dance_time;
		private float finish_time;
		private bool is_activated;
		private bool is_activated_on_start;
		private bool is_paused;

		public BadAppleController(EntityData data, Vector2 offset) : base(data.Position + offset) {
			// PauseUpdate keeps Update running while the level is paused, which the pause handling
			// below relies on.
			this.Tag = (Tags.HUD | Tags.PauseUpdate);
			this.is_activated_on_start = data.Bool("active", true);
			this.w = data.Int("fieldWidth", 40);
			this.h = data.Int("fieldHeight", 23);
		}

		public override void Awake(Scene scene) {
			base.Awake(scene);
			this.level = scene as Level;
			#pragma warning disable CS0618
			Audio.SetMusic(null);
			Audio.SetAmbience(null);
			#pragma warning restore CS0618
			list_snapshots = new List<CustomVideoSnapshot>();
			// The frames ship with the mod, in BadApple/frames.txt under its folder.
			var stream = new System.IO.StreamReader(System.IO.Path.Combine(BelveRelModule.Instance.Metadata.PathDirectory, "BadApple", "frames.txt"));
			float time = 0;
			int number;
			int row_number = 0;
			// In the file, a space marks a lit cell and END closes a frame. A TIME: line gives
			// milliseconds, so TIME: 1500 is 1.5 s, and it carries over to later frames until
			// replaced.
			bool[,] rows = new bool[w,h];
			while (!stream.EndOfStream) {
				var line = stream.ReadLine();
				if (line=="")
					continue;
				if (line=="END") {
					list_snapshots.Add(new CustomVideoSnapshot(time, rows));
					row_number = 0;
					// Each frame gets a fresh array because the snapshot just stored keeps a
					// reference to the old one.
					rows = new bool[w,h];
				}
				else if (line.StartsWith("TIME: ")) {
					// A stamp that doesn't parse becomes -1, which is never above dance_time, so
					// that frame is due from the start.
					if (int.TryParse(line.Substring(6), out number))
						time = 0.001f * number;
					else
						time = -1f;
				}
				else {
					for (int i = 0;i<line.Length;i++) {
						rows[i,row_number] = (line[i]==' ');
					}
					row_number++;
				}
			}
			// Max throws on an empty list, so the file needs at least one END-terminated frame.
			finish_time = list_snapshots.Max(t => t.time_seconds);
			mass_pixels = new Lightning[w,h];
			mass_bunny_states = new bool[w,h];
			for (int i = 0;i<w;i++) {
				for (int j=0;j<h;j++) {
					mass_pixels[i,j] = new Lightning(Position + new Vector2(8*i, 8*j), 8, 8);
				}
			}
			if (is_activated_on_start)
				Activate();
		}

		public void Activate() {
			if (is_activated)
				return;
			is_activated = true;
			dance_time = -0.25f;
			// Subtracting a negative offset puts dt_start 250 ms in the future. dance_time
			// therefore starts at -0.25, and a frame stamped 0 shows a quarter second after the
			// music starts.
			dt_start = DateTime.Now - TimeSpan.FromMilliseconds(1000*(double)dance_time);
			#pragma warning disable CS0618
			Audio.SetMusic("event:/curly/BadApple!!");
			#pragma warning restore CS0618
			Add(new Coroutine(DanceCoroutine(), true));
		}

		public override void Update() {
			base.Update();
			if (level.Paused) {
				if (!is_paused) {
					Audio.PauseMusic = true;
					dt_pause = DateTime.Now;
					is_paused = true;
				}
				return;
			}
			else if (is_paused) {
				Audio.PauseMusic = false;
				// Moving dt_start forward by the pause length keeps the paused time out of
				// dance_time.
				dt_start += (DateTime.Now - dt_pause);
				is_paused = false;
			}
			if (is_activated)
				dance_time = (float)(DateTime.Now - dt_start).TotalSeconds;
		}

		public override void Render() {
			base.Render();
		}

		private IEnumerator DanceCoroutine() {
			while (true) {
				// This takes the last due snapshot in file order, so stamps are expected to
				// ascend. If none is due yet, it waits a frame.
				CustomVideoSnapshot snapshot = list_snapshots.LastOrDefault((CustomVideoSnapshot t) => t.time_seconds <= dance_time);
				if (snapshot==null) {
					yield return null;
					continue;
				}
				bool[,] cmp = snapshot.mass_pixels;
				for (int i=0;i<w;i++) {
					for (int j=0;j<h;j++) {
						bool new_state = cmp[i,j];
						// mass_bunny_states mirrors which cells are in the level, so each
						// Lightning is added or removed only when its state changes.
						if (mass_bunny_states[i,j]==new_state)
							continue;
						mass_bunny_states[i,j] = new_state;
						if (new_state)
							level.Add(mass_pixels[i,j]);
						else
							level.Remove(mass_pixels[i,j]);
					}
				}
				// The frame stamped with the last time has been drawn, so the video ends.
				if (snapshot.time_seconds >= finish_time)
					yield break;
				yield return null;
			}
		}

	}
}
