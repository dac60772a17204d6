/*
 * Sets a named session counter to a fixed value at the moment chosen by mode: when the level loads
 * (Awake), when the player enters, or when the player leaves. Any other mode string never fires.
 * With onlyOnce the trigger removes itself after firing.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("BelveRel/SetCounterTrigger")]
class SetCounterTrigger : Trigger
{
    string counter;
    string mode;
    int value;
    bool is_only_once;
    public SetCounterTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        // A missing mode attribute means OnPlayerEnter.
        mode = data.Attr("mode", "OnPlayerEnter");
        counter = data.Attr("counter");
        value = data.Int("value");
        is_only_once = data.Bool("onlyOnce");
    }
    public override void Awake(Monocle.Scene scene)
    {
        base.Awake(scene);
        if (mode == "OnLoadLevel")
        {
            Activate();
        }
    }
    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        if (mode == "OnPlayerEnter")
        {
            Activate();
        }
    }
    public override void OnLeave(Player player)
    {
        base.OnLeave(player);
        if (mode == "OnPlayerLeave")
        {
            Activate();
        }
    }
    void Activate()
    {
        // Overwrites the counter with value rather than adding to it.
        SceneAs<Level>().Session.SetCounter(counter, value);
        if (is_only_once)
        {
            RemoveSelf();
        }
    }
}
