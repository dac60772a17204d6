/*
 * A dancing curly brace figure that plays directional move animations on request and spawns a
 * floating label and a sound for each dash. It can also switch into a chaotic mode that flips
 * between poses at random. Adding it to a scene turns off CollabUtils2's save-and-return-to-lobby
 * option for the session.
 */
using Celeste.Mod.CollabUtils2;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using MonoMod.Utils;
using Monocle;

namespace Celeste.Mod.BelveRel._Curly;

[CustomEntity("BelveRel/CurlyBraceDanceDummy")]
internal class CurlyBraceDanceDummy : Entity
{
    private Level level;
    private Sprite sprite;
    private bool is_chaotic;
    private int event_chaotic;
    private float timer_chaotic;

    public CurlyBraceDanceDummy(EntityData data, Vector2 offset) : base(data.Position + offset) { }

    public override void Added(Scene scene)
    {
        base.Added(scene);

        CollabUtils2.CollabModule.Instance.Session.SaveAndReturnToLobbyAllowed = false; //Блокировка на возвращение

        level = scene as Level;
        Add(sprite = GFX.SpriteBank.Create("CurlyBraceDance_CurlyBrace"));
    }

    public override void Update()
    {
        base.Update();

        if (is_chaotic)
        {
            timer_chaotic += Engine.DeltaTime;

            if (timer_chaotic >= 0.04f)
            {
                timer_chaotic = 0;
                // Adding 1 to 4 and wrapping at 5 never lands on the current pose, so every tick
                // changes it. Example: 3 + 4 = 7 wraps to 2, which plays the down move.
                event_chaotic += Calc.Random.Next(1, 5);

                if (event_chaotic >= 5)
                { event_chaotic -= 5; }

                switch (event_chaotic)
                {
                    case 0: sprite.Play("idle"); break;
                    case 1: PlaySprite(DirectionEnum.Up); break;
                    case 2: PlaySprite(DirectionEnum.Down); break;
                    case 3: PlaySprite(DirectionEnum.Left); break;
                    case 4: PlaySprite(DirectionEnum.Right); break;
                }
            }
        }
    }

    /// <summary>
    /// Turning chaos off returns the sprite to idle at once.
    /// </summary>
    public void BeingChaotic(bool value = true)
    {
        is_chaotic = value;
        if (!value)
        { sprite.Play("idle"); }
    }

    public void PlaySprite(DirectionEnum direction)
    {
        sprite.Play("move" + direction.ToString());
    }

    public void TryDash(DirectionEnum direction)
    {
        // The sound event uses the lowercase direction name, while the animation uses the name
        // unchanged.
        Audio.Play("event:/curly/curly_" + direction.ToString().ToLower());
        PlaySprite(direction);

        // The label starts 36 pixels above with a random horizontal offset of -30 to 29, and
        // drifts up at 60 with a random sideways speed of -45 to 44.
        level.Add(new DanceLabel(this.Position + new Vector2(Calc.Random.Next(-30, 30), -36), new Vector2(Calc.Random.Next(-45, 45), -60), Color.White, direction.ToString(), 0.1f));
    }
}
