/*
 * Acts only when it is removed from a level: it empties the session's key list and its DoNotLoad
 * set, so whatever was recorded there is forgotten.
 */
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("BelveRel/ClearKeyInfoOnDeath")]
    class ClearKeyInfoOnDeath : Entity
    {
        public ClearKeyInfoOnDeath(EntityData data, Microsoft.Xna.Framework.Vector2 offset) : base(data.Position + offset)
        {
        }

        public override void Removed(Scene scene)
        {
            base.Removed(scene);
            Level level = scene as Level;
            level.Session.Keys.Clear();
            level.Session.DoNotLoad.Clear();
        }
    }
}
