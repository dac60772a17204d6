/*
 * Places a console sprite the player can talk to; talking locks the player and opens a terminal
 * window built from the map's title, position and size. An optional dialogue plays before the
 * first opening in a session, tracked by one session flag shared by every such terminal. An
 * existing window in the level is shown again instead of creating a new one, so its text, position
 * and size persist, and another terminal's settings are ignored while that window exists.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Portaline;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Collections.Generic;
using static Celeste.TextMenu;

namespace Celeste.Mod.BelveRel._Man;

[CustomEntity(new string[] { "BelveRel/UbuntuTerminal" })]
class UbuntuTerminal : Entity
{
    TalkComponent talk_component;
    string title;
    string dialogue;
    int x, y;
    int width, height;
    public UbuntuTerminal(EntityData data, Vector2 offset) : base(data.Position + offset) 
    {
        title = Dialog.Clean(data.Attr("title"));
        dialogue = data.Attr("dialogueBeforeOpen");
        x = data.Int("windowX");
        y = data.Int("windowY");
        width = data.Int("windowWidth");
        height = data.Int("windowHeight");
    }
    public override void Awake(Scene scene)
    {
        base.Awake(scene);

        Image image = new Image(GFX.Game["objects/pico8Console"]);
        // Sets the origin to the texture's middle so the sprite is centered on the entity
        // position.
        image.Origin = new Vector2(GFX.Game["objects/pico8Console"].Width / 2, GFX.Game["objects/pico8Console"].Height / 2);
        
        Add(image);
        // The talk zone is 12 pixels wide centered on the entity, spanning 16 pixels above and
        // below; the indicator sits 12 pixels up.
        Add(talk_component = new TalkComponent(new Rectangle(-6, -16, 12, 32), new Vector2(0, -12), delegate(Player player) 
        { 
            Add(new Coroutine(OpenCoroutine(player)));
        }));
    }

    IEnumerator OpenCoroutine(Player player)
    {
        Level level = player.SceneAs<Level>();
        // The lock holds through the dialogue; the window's own Show locks again and Hide releases
        // it.
        Methods.PlayerLock(player, true);
        if (dialogue != "" && !level.Session.GetFlag("BelveRel_UbuntuTerminalDialogue"))
        {
            level.Session.SetFlag("BelveRel_UbuntuTerminalDialogue");
            // Waits for the textbox to close before the window appears.
            yield return Textbox.Say(dialogue);
        }

        List<UbuntuTerminalInteractiveUI> ui = level.Entities.FindAll<UbuntuTerminalInteractiveUI>();
        if (ui.Count == 0)
        {
            player.SceneAs<Level>().Add(new UbuntuTerminalInteractiveUI(new Vector2(x, y), width, height, title));
        }
        else
        {
            ui[0].Show();
        }
    }
}
