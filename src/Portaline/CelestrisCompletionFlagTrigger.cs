/*
 * Records the trigger's configured flag name in the mod's save data when the player enters, then
 * removes itself, so each instance acts once.
 */
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("BelveRel/CelestrisCompletionFlagTrigger")]
    class CelestrisCompletionFlagTrigger : Trigger
    {
        string flag;

        public CelestrisCompletionFlagTrigger(EntityData data, Microsoft.Xna.Framework.Vector2 offset) : base(data, offset)
        {
            flag = data.Attr("flag");
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);

            // The Contains check keeps the saved collection free of duplicates across repeated
            // visits.
            if (!BelveRelModule.Instance.SaveData.CelestrisCompletionFlags.Contains(flag))
            {
                BelveRelModule.Instance.SaveData.CelestrisCompletionFlags.Add(flag);
            }

            RemoveSelf();
        }
    }
}
