/*
 * One option of a choice menu: a bordered face picture with a caption, plus the action to run when
 * it is picked. SetChoosen sets full opacity when chosen and half when not. Update slides the
 * option right toward max_dx while chosen and back toward 0 otherwise. Render draws all three
 * layers at that offset, dimmed by the caller's alpha_back.
 */
using System;
using Monocle;
using MonoMod.Utils;
using Celeste.Mod;
using Celeste;
using FMOD.Studio;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline;

internal class HelpCustomChooseDialogue
{
    private MTexture texture_border, texture_face;
    private Action action;
    private string text;
    private float x, y, dx, max_dx, alpha;
    private int index;
    private bool is_choosen;
    public HelpCustomChooseDialogue(MTexture texture_border, MTexture texture_face, string text, Action action, int index, float x, float y, float max_dx, bool is_choosen = false)
    {
        this.texture_border = texture_border;
        this.texture_face = texture_face;
        this.text = text;
        this.action = action;
        this.index = index;
        this.x = x;
        this.y = y;
        this.max_dx = max_dx;
        this.is_choosen = is_choosen;
        alpha = is_choosen ? 1f : 0.5f;
    }
    public void SetChoosen(bool value)
    {
        is_choosen = value;
        alpha = value ? 1f : 0.5f;
    }
    public void Update()
    {
        if (is_choosen && dx < max_dx)
        {
            // Moves at 600 units per second; at 60 fps that is 10 per frame, so a max_dx of 50 is
            // reached in five frames. The last step can pass max_dx or 0 by up to one frame's
            // step.
            dx += Engine.DeltaTime * 600f;
        }
        else if (!is_choosen && dx > 0f)
        {
            dx -= Engine.DeltaTime * 600f;
        }
    }
    public void Render(float alpha_back = 1f)
    {
        // The last argument is the scale, so the border is drawn at 70% and the face at 80% size.
        // The face and text offsets are measured from the border's corner.
        texture_border.Draw(new Vector2(x + dx, y), Vector2.Zero, Color.White * alpha * alpha_back, 0.7f);
        texture_face.Draw(new Vector2(x + dx + 80f, y + 80f), Vector2.Zero, Color.White * alpha * alpha_back, 0.8f);
        ActiveFont.Draw(text, new Vector2(x + dx + 340f, y + 110f), Vector2.Zero, Vector2.One, Color.White * alpha * alpha_back);
    }
    public Action GetAction => action;
}
