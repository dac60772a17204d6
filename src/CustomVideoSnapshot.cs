/*
 * Holds one video frame: its time in seconds and its grid of lit cells.
 */
using MonoMod;

namespace Celeste.Mod.BelveRel {
	class CustomVideoSnapshot {

		public float time_seconds;
		public bool[,] mass_pixels;

		public CustomVideoSnapshot(float time_seconds, bool[,] mass_bunnies) {
			this.time_seconds = time_seconds;
			// The array is stored by reference, not copied.
			this.mass_pixels = mass_bunnies;
		}

	}
}
