/*
 * Marks an area, by its integer rectangle, where explosions are weakened by a power factor, 0.12
 * by default. Each object kind whose bool is set in the map is added to a semicolon-prefixed list
 * that callers can read.
 */
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using System;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("Portal/LemonExplodePreventTrigger")]
class LemonExplodePreventTrigger : Trigger
{
	private string list_objects;
	private float explode_power_koef;

    public LemonExplodePreventTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
		explode_power_koef = data.Float("explodePowerKoef", 0.12f);

		list_objects = "";
		foreach (string item in "player;cube;cubeOnButton;pellet;spinner;dustbunny".Split(';'))
		{
			if (data.Bool(item, false))
			{
				// With player and cube enabled the list is ";player;cube"; with none enabled it
				// stays empty.
				list_objects += ";" + item;
			}
		}
	}
    public string GetListObjects => list_objects;
    public float GetExplodePowerKoef => explode_power_koef;
    /// <summary>
    /// Position and size are cut down to whole numbers.
    /// </summary>
    public Rectangle GetRect => new Rectangle((int)Position.X, (int)Position.Y, (int)Width, (int)Height);
}
