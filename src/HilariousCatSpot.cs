/*
 * Spawns a PettableCat 4 px above its position, but only when HonlyHelper is loaded and the save
 * holds the completion flag. It then always removes itself.
 */
using System;
using System.Linq;
using Celeste.Mod.Entities;
using Celeste.Mod.HonlyHelper;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod;

namespace Celeste.Mod.BelveRel {
	[CustomEntity("BelveRel/HilariousCatSpot")]
	class HilariousCatSpot : Entity {

		private String flag;

		public HilariousCatSpot(EntityData data, Vector2 offset) : base(data.Position + offset) {
			flag = data.Attr("savedataFlag","");
		}

		public override void Awake(Scene scene) {
			base.Awake(scene);
			// An empty savedataFlag falls back to the default flag name.
			if (flag=="")
				flag = "CC_Celestris_PetTheCat";
			if (BelveRelModule.HonlyLoaded && BelveRelModule.Instance.SaveData.CelestrisCompletionFlags.Contains(flag))
				scene.Add(new PettableCat(Position + new Vector2(0, -4), ""));
			RemoveSelf();
		}

	}
}
