/*
 * Registers a map trigger named Portal/TurretShotDestroyTrigger; it only passes its map data to
 * the base Trigger and adds no behaviour of its own.
 */
using Celeste.Mod.Entities;
using MonoMod.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Celeste.Mod.BelveRel;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/TurretShotDestroyTrigger")]
    internal class TurretShotDestroyTrigger : Trigger
    {
        public TurretShotDestroyTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
        }
    }
}
