/*
 * Places a key only after a completion flag is saved. The marker then removes itself whether or
 * not a key was added.
 */
using System;
using System.Linq;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod;

namespace Celeste.Mod.BelveRel {
	[CustomEntity("BelveRel/HilariousKeySpot")]
	class HilariousKeySpot : Entity {

		private String flag;
		private int key_id;

		public HilariousKeySpot(EntityData data, Vector2 offset) : base(data.Position + offset) {
			flag = data.Attr("savedataFlag","");
			key_id = data.Int("keyID", 0);
		}

		public override void Awake(Scene scene) {
			base.Awake(scene);
			// An empty flag never spawns a key.
			if (flag!="" && BelveRelModule.Instance.SaveData.CelestrisCompletionFlags.Contains(flag)) {
				Level l = scene as Level;
				// The key's EntityID pairs the room name with keyID, so once collected it does not
				// spawn again.
				if (!Methods.isKeyCollected(l, key_id))
					l.Add(new Key(Position, new EntityID(l.Session.Level, key_id)));
			}
			RemoveSelf();
		}

	}
}
