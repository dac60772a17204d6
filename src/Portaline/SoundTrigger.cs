/*
 * Plays a named sound event the first time the player enters, then removes itself so it plays only
 * once while loaded.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("BelveRel/SoundTrigger")]
class SoundTrigger : Trigger
{
    string sound;
    public SoundTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        sound = data.Attr("sound");
    }

    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        Audio.Play(sound);
        RemoveSelf();
    }
}
