/*
 * Keeps a barrier shut until the player stands beside it long enough to light a set number of
 * heart markers, then animates it open for the rest of the session. The constructor lays the
 * markers out in a grid. Awake builds solids for the top and bottom halves and reads the player's
 * progress count. Update lights and drains markers one at a time and starts the opening coroutine,
 * which shrinks both solids to 8 pixels. A per-door session flag makes Awake open the door at once
 * on later loads.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Linq;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("Portal/CustomHeartDoor")]
class CustomHeartDoor : Entity
{

    Level level;
    Player player;

    DirectionEnum dir;
    Solid solidTop;
    Solid solidBottom;
    Rectangle rect_draw;
    Rectangle rect_open;
    MTexture texture_mist;
    MTexture texture_edge;
    MTexture texture_top;

    Color color;

    CustomHeartDoorSprite[] mass_sprites;

    string type;

    int id;
    int w;
    int h;
    int rows;

    /// <summary>
    /// hearts_requires is both the marker count and the opening threshold. hearts_current is the
    /// progress read in Awake. hearts_filled is how many markers are lit now, from 0 up to
    /// hearts_current.
    /// </summary>
    int hearts_requires;
    int hearts_current;
    int hearts_filled;

    float heart_timer;
    float heart_delay;

    float edge_shift;
    float flashbang_alpha;

    float height;

    float mist_x;
    float mist_y;

    /// <summary>
    /// is_opened stops filling and edge scrolling and switches the body to two strips;
    /// is_opened_visual switches the edges to the open style and is only set later, inside the
    /// coroutine.
    /// </summary>
    bool is_opened;
    bool is_opened_visual;


    public CustomHeartDoor(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        { id = data.ID; w = data.Width; h = data.Height; }

        // Only the text before "To" is parsed, so the default "LeftToRight" passes "Left".
        dir = PortalController.GetDirectionFromString(data.Attr("direction", "LeftToRight").Before("To"));

        color = Methods.GetColorFromString(data.Attr("color", ""));

        heart_delay = data.Float("heartOpenDelay", 0.24f);

        type = data.Attr("type", "Birds");
        hearts_requires = data.Int("requires", 0);

        texture_mist = GFX.Game["objects/heartdoor/mist"];
        texture_edge = GFX.Game["objects/heartdoor/edge"];
        texture_top = GFX.Game["objects/heartdoor/top"];

        height = h / 2;

        rect_draw = new Rectangle((int)Position.X, (int)Position.Y, w, h);
        // Fill zone: 24 pixels wide and as tall as the door, just left of it when dir's underlying
        // value is 0 and just right of it otherwise.
        rect_open = new Rectangle((int)(Position.X + ((int)dir == 0 ? -24 : w)), (int)Position.Y, 24, h);

        { string spr = data.Attr("heartSprite", "BelveRel_Portal_HeartDoorBird"); int cols = data.Int("heartColumns", 2);
            // For example, 5 required in 2 columns gives ceil(2.5) = 3 rows.
            rows = (int)Math.Ceiling(1.0f * hearts_requires / cols);

            mass_sprites = new CustomHeartDoorSprite[hearts_requires];

            // Markers sit on a 12-pixel grid centred in the door: with w = 32, h = 48 and a 2×2
            // grid, marker 0 is at (10, 18) and marker 3 at (22, 30). Markers with 2*i/cols below
            // rows get direction 2, the rest 3. The last argument is the push distance after which
            // a marker stops drawing, here 5 + 24 - 6 = 23.
            for (int i = 0; i < mass_sprites.Length; i++)
                mass_sprites[i] = new CustomHeartDoorSprite(this, GFX.SpriteBank.Create(spr), new Vector2(w / 2 + 12f * ((i % cols) - 0.5f * cols + 0.5f), h / 2 + 12f * (i / cols - 0.5f * rows + 0.5f)), (DirectionEnum)(2 * i / cols < rows ? 2 : 3), i / cols, i % cols, 5 + h / 2 - Math.Abs(12f * (i / cols - 0.5f * rows + 0.5f)));
        }

    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);

        { level = scene as Level; player = level.Tracker.GetEntity<Player>(); }

        level.Add(solidTop = new Solid(Position, w, height, true));
        level.Add(solidBottom = new Solid(Position + new Vector2(0, h - height), w, height, true));

        hearts_current = 0;

        // An unrecognised type leaves the count at 0. Goblets sums the trophy counts of all
        // least-portals statistics; a null list, before statistics load, counts as 0.
        switch (type)
        {
            case "Birds":       hearts_current = BelveRelModule.Instance.SaveData.PortalCollectedBirdIndexes.Count;                                 break;
            case "Cameras":     hearts_current = BelveRelModule.Instance.SaveData.PortalAttachedCamerasID.Count;                                    break;
            case "Goblets":     var value = PortalStatisticController.GetLeastPortalsAll();  hearts_current = value == null? 0 : value.Sum(t => t.GetCountTrophies()); break;
            case "Challenges":  hearts_current = BelveRelModule.Instance.SaveData.PortalCompletedChallenges.Count;                                     break;
        }

        // Runs after the solids are created, because OpenInstantly resizes them.
        if (level.Session.GetFlag("BelveRel_CustomHeartDoorOpened_" + id.ToString()))
            OpenInstantly();
    }

    public override void Update()
    {
        base.Update();

        mist_x += Engine.DeltaTime * 17; if (mist_x >= 160) mist_x -= 160;
        mist_y += Engine.DeltaTime * 29; if (mist_y >= 160) mist_y -= 160;

        if (!is_opened)
        {
            edge_shift += 12f * Engine.DeltaTime;
            if (edge_shift >= 8) edge_shift -= 8;
        }

        // While the player stands in the fill zone, one marker lights every heart_delay seconds
        // until hearts_current is reached. After the player leaves, markers go dark every 0.08
        // seconds, last lit first. heart_timer is shared by both branches, so a partly elapsed
        // interval carries over.
        if (!is_opened && player != null)
        {
            if (hearts_filled < hearts_current && player.CollideRect(rect_open))
            {
                heart_timer += Engine.DeltaTime;

                if (heart_timer >= heart_delay)
                {
                    heart_timer = 0;
                    // hearts_filled is below hearts_current here; if hearts_current exceeds
                    // requires, the index is still bounded because reaching requires opens the
                    // door first. A door requiring none has no marker to light.
                    if (hearts_filled < mass_sprites.Length)
                        mass_sprites[hearts_filled].Open();
                    Audio.Play("event:/game/09_core/frontdoor_heartfill");

                    // The flag is saved as soon as the count is met, so a reload opens instantly
                    // even if the animation never finished.
                    if (++hearts_filled >= hearts_requires)
                    {
                        is_opened = true;

                        level.Session.SetFlag("BelveRel_CustomHeartDoorOpened_" + id.ToString());
                        edge_shift = 0;

                        Add(new Coroutine(CoroutineTryOpen()));
                    }

                }
            }
            else if (hearts_filled > 0 && !player.CollideRect(rect_open))
            {
                heart_timer += Engine.DeltaTime;

                if (heart_timer >= 0.08f)
                {
                    heart_timer = 0;
                    mass_sprites[--hearts_filled].Close();
                }
            }




        }
    }

    IEnumerator CoroutineTryOpen()
    {
        yield return 0.6f;

        Audio.Play("event:/game/09_core/frontdoor_unlock");

        // With an odd row count, markers whose direction points up (negative Y) are pushed 16
        // pixels and the rest 4, instead of 8 each.
        bool odd = rows % 2 == 1;

        foreach (var spr in mass_sprites)
        {
            spr.GetSprite.Color = Color.White * 0.5f;

            float y = 8;

            if (odd) y += spr.GetDirection.Y < 0 ? 8 : -4;

            spr.SetAccet(y);
        }

        is_opened_visual = true;
        Depth = -9999999;

        // The flash rises at 5 per second to 0.6, about 0.12 s, then fades at 2 per second, about
        // 0.3 s.
        while (flashbang_alpha < 0.6f)
        {
            flashbang_alpha += 5f * Engine.DeltaTime;
            yield return null;
        }

        while (flashbang_alpha > 0)
        {
            flashbang_alpha -= 2f * Engine.DeltaTime;
            yield return null;
        }

        yield return 0.6f;

        // Emits 721 shimmer and slice pairs along a line through the door's vertical middle, from
        // 720 pixels left to 720 pixels right of its position.
        for (int i = -720; i <= 720; i += 2)
        {
            level.ParticlesFG.Emit(HeartGemDoor.P_Shimmer, Position + new Vector2(i, h / 2));
            level.ParticlesFG.Emit(HeartGemDoor.P_Slice, Position + new Vector2(i, h / 2));
        }

        // The solids shrink at 120 pixels per second while the markers move outward at the same
        // rate. The bottom solid is moved each frame so it stays flush with the door's bottom
        // edge.
        while (height > 8)
        {
            height -= 120 * Engine.DeltaTime;

            foreach (var spr in mass_sprites)
                spr.AddAccet(120 * Engine.DeltaTime);

            solidTop.Collider.Height = height;
            solidBottom.Collider.Height = height;
            solidBottom.Y = Position.Y + h - height;

            yield return null;
        }

        // The last step can overshoot below 8, so the height is snapped back to 8.
        height = 8;
        
        is_opened = true;
    }

    /// <summary>
    /// Jumps to the end state of CoroutineTryOpen with no sound, flash or particles. The marker
    /// sprites are taken off the entity rather than pushed out.
    /// </summary>
    void OpenInstantly()
    {
        is_opened = true;
        is_opened_visual = true;
        edge_shift = 0;
        height = 8;
        Depth = -9999999;
        level.Session.SetFlag("BelveRel_CustomHeartDoorOpened_" + id.ToString());

        solidTop.Collider.Height = height;
        solidBottom.Collider.Height = height;
        solidBottom.Y = Position.Y + h - height;

        foreach (var spr in mass_sprites)
            Remove(spr.GetSprite);
    }

    public override void Render()
    {
        if (!is_opened)
        {
            Draw.Rect(rect_draw, color);
            texture_mist.GetSubtexture((int)mist_x, (int)mist_y, w, h).Draw(Position);
        }
        else
        {
            Draw.Rect(new Rectangle((int)Position.X, (int)Position.Y,     w, (int)height), color);
            Draw.Rect(new Rectangle((int)Position.X, (int)Position.Y + h - (int)height, w, (int)height), color);

            MTexture mist = texture_mist.GetSubtexture((int)mist_x, (int)mist_y, w, (int)height);

            mist.Draw(Position);
            mist.Draw(Position + new Vector2(0, h - height));
        }

        // Closed edges are mirrored 8-pixel tiles that scroll in opposite directions. Starting at
        // i = -1 fills the gap that opens at the top as edge_shift grows.
        if (!is_opened_visual)
        {

            for (int i = -1; i < height / 4; i++)
            {
                texture_edge.Draw(Position      + new Vector2(     8, edge_shift + 8 * i), Vector2.Zero, Color.White, new Vector2(-1, 1));
                texture_edge.Draw(Position      + new Vector2(w - 8,     8 - edge_shift + 8 * i));
            }

        }
        else
        {
            // Open edges only line the remaining strips, counted inward from both ends. A row of
            // top tiles caps each strip's inner face, the upper row flipped vertically.
            Color edges = Color.White * 0.7f;

            for (int i = 0; i < height / 8; i++)
            {
                texture_edge.Draw(Position      + new Vector2(    8,          8 * i), Vector2.Zero, edges, new Vector2(-1, 1));
                texture_edge.Draw(Position      + new Vector2(    8, h - 8   - 8 * i), Vector2.Zero, edges, new Vector2(-1, 1));

                texture_edge.Draw(Position      + new Vector2(w - 8,         8 * i), Vector2.Zero, edges);
                texture_edge.Draw(Position      + new Vector2(w - 8, h - 8 - 8 * i), Vector2.Zero, edges);
            }

            for (int i = 0; i < w / 8; i++)
            {
                texture_top.Draw(Position + new Vector2(8 * i, height), Vector2.Zero, edges, new Vector2(1, -1));
                texture_top.Draw(Position + new Vector2(8 * i, h - height), Vector2.Zero, edges, new Vector2(1, 1));
            }
        }

        // This override does not call base.Render, so the marker components are drawn only here,
        // and each hides itself once pushed past its limit.
        foreach (var spr in mass_sprites)
            spr.Render();

        if (flashbang_alpha > 0)
            Draw.Rect((int)Position.X - 2000, (int)Position.Y - 1000, 4000, 2000, color * flashbang_alpha);

    }
}
