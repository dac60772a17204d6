/*
 * Switches music when the player enters, gated by two session flags. flagOnly must be empty or
 * set, and flagIgnore must be empty or unset. The track playing at entry is remembered, so with
 * resetOnLeave, leaving restores it, but only if this entry actually changed the music.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("BelveRel/MusicFlagTrigger")]
class MusicFlagTrigger : Trigger
{
    string music;
    string music_old;
    string flag_only;
    string flag_ignore;
    bool is_reset_on_leave;

    bool is_activated;

    public MusicFlagTrigger(EntityData data, Vector2 offset) : base(data, offset) 
    {
        music = data.Attr("music");
        flag_only = data.Attr("flagOnly");
        flag_ignore = data.Attr("flagIgnore");
        is_reset_on_leave = data.Bool("resetOnLeave");
    }

    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        // Captured on every entry, even when the flags block the change, so it always holds the
        // music from the latest entry.
        music_old = Audio.CurrentMusic;
        Session session = player.SceneAs<Level>().Session;

        if (flag_only == "" || session.GetFlag(flag_only))
        {
            if(flag_ignore == "" || !session.GetFlag(flag_ignore))
            {
                Audio.SetMusic(music, true, true);
                is_activated = true;
            }
        }
    }

    public override void OnLeave(Player player)
    {
        base.OnLeave(player);
        if(is_reset_on_leave && is_activated)
        {
            Audio.SetMusic(music_old, true, true);
        }
        // Cleared on each leave, so a blocked entry after an activated one won't restore anything.
        is_activated = false;
    }
}
