/*
 * Shows a challenge label on the HUD while the player stands on the ground inside a given
 * rectangle and can move. It calls the supplied onTalk callback the first time the Talk button is
 * pressed there. Update works out the overlap, fades the label in and detects the press, and
 * Render draws the label only while the prompt is active and the player overlaps.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste;

namespace Celeste.Mod.BelveRel
{
    internal class HKRadiance_IntroCutsceneTalkComponent : Entity
    {
        private Player player;
        private Rectangle rect_collide;
        private Action<Player> onTalk;
        private Vector2 location;
        private MTexture texture_challenge;
        private float alpha_texture;
        private bool is_active;
        private bool is_player_collide;
        private bool is_pressed_previously;
        public HKRadiance_IntroCutsceneTalkComponent(Rectangle rect_collide, Vector2 location, Action<Player> onTalk)
        {
            // The entity is tagged as HUD, which is why Render converts the world location with
            // Methods.PositionToMouseCoords before drawing.
            Tag = (int)Tags.HUD;
            is_active = true;
            this.location = location;
            this.rect_collide = rect_collide;
            this.onTalk = onTalk;
            alpha_texture = 0f;
            texture_challenge = GFX.Game["Evidence02/objects_hk/challenge_label"]; 
        }
        public override void Added(Scene scene)
        {
            base.Added(scene);
            Level level = scene as Level;
            player = level.Tracker.GetEntity<Player>();
        }
        public override void Update()
        {
            base.Update();
            if (player == null)
            {
                RemoveSelf();
                return;
            }
            // All three conditions must hold together: the player can move, overlaps rect_collide
            // and is on the ground.
            is_player_collide = Methods.PlayerCanMove(player) && player.CollideRect(rect_collide) && player.OnGround();
            // The label fades in over 0.4 s but disappears at once when the player leaves; alpha
            // may pass 1 by up to one frame's step.
            if (is_player_collide && alpha_texture < 1f)
                alpha_texture += Engine.DeltaTime / 0.4f;
            else if (!is_player_collide && alpha_texture > 0f)
                alpha_texture = 0f;
            // A press counts only on the frame the button goes down, so holding Talk while walking
            // into the area does not fire it.
            if (is_active && is_player_collide && Input.Talk.Check && !is_pressed_previously)
            {
                // is_active is cleared before the callback runs, so onTalk fires at most once and
                // the label stops rendering afterwards.
                is_active = false;
                onTalk(player);
            }
            is_pressed_previously = Input.Talk.Check || Input.Talk.Pressed;
        }
        public override void Render()
        {
            base.Render();
            if(is_active && is_player_collide)
            {
                Vector2 position = Methods.PositionToMouseCoords(SceneAs<Level>(), location);
                texture_challenge.DrawCentered(position, Color.White * alpha_texture);
            }
        }
    }
}
