/*
 * A straight lethal beam from a fixed centre and angle passes through charge, attack and stop
 * phases on timers, then removes itself. Update advances the string state. CollideCheck tests the
 * player only in the attack phase and only while the sprite shows its "on" animation. Render draws
 * one start segment, then repeats the body sprite along the angle.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel
{
    class HKRadianceBeam : Entity
    {
        private Level level;
        private Sprite sprite;
        private Sprite sprite_first;

        private Vector2 center;

        private float angle;

        private int count_sprites; // default 15

        private bool is_create_sound;

        // charge or attack or stop
        private string state;

        private float timer_charge; // default 0.5f
        private float timer_attack; // default 0.8f
        private float timer_stop = 0.3f;

        /// <summary>
        /// count_sprites sets how many segments Render draws; time_charge and timer_attack set the
        /// first two phase lengths in seconds.
        /// </summary>
        public HKRadianceBeam(Vector2 center, float angle, bool is_create_sound, int count_sprites = 15, float time_charge = 0.5f, float timer_attack = 0.8f)
        {
            this.center = center;
            this.angle = angle;
            this.count_sprites = count_sprites;
            this.is_create_sound = is_create_sound;

            state = "charge"; 
            this.timer_charge = time_charge;
            this.timer_attack = timer_attack;
            timer_stop = 0.3f;

            Add(sprite = GFX.SpriteBank.Create("HollowKnight_RadianceBeam"));
            Add(sprite_first = GFX.SpriteBank.Create("HollowKnight_RadianceBeamStart"));
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);

            this.level = scene as Level;
        }

        // charge: 0.5s
        // attack: 0.8s
        // stop: 0.3s
        public override void Update()
        {
            base.Update();

            switch (state)
            {
                case "charge":
                    timer_charge -= Engine.DeltaTime;
                    if (timer_charge <= 0f)
                    {
                        state = "attack";
                        sprite.Play("attack");
                        sprite_first.Play("attack");
                        // Only beams created with is_create_sound play the fire sound.
                        if (is_create_sound) Audio.Play(SFX.char_bad_boss_laser_fire);
                    }
                    break;
                case "attack":
                    timer_attack -= Engine.DeltaTime;
                    if (timer_attack <= 0f)
                    {
                        state = "stop";
                        sprite.Play("stop");
                        sprite_first.Play("stop");

                    }
                    // Attack-phase frames showing any other animation do no harm; the switch to
                    // "on" comes from the sprite bank's animation setup.
                    if (sprite.CurrentAnimationID == "on")
                    {
                        CollideCheck();
                    }
                    break;
                case "stop":
                    timer_stop -= Engine.DeltaTime;
                    if (timer_stop <= 0f)
                    {
                        RemoveSelf();
                    }
                    break;
                
            }
        }

        protected void CollideCheck()
        {
            Level level1 = SceneAs<Level>();

            // The hit test covers the span from 12 px to 2000 px along the angle.
            Vector2 start = center + Calc.AngleToVector(angle, 12f);

            Vector2 end = center + Calc.AngleToVector(angle, 2000f);

            // Tests three parallel lines, the centre line and one 2 px to each side, so the lethal
            // band is about 4 px wide.
            Vector2 perpendicular = Calc.SafeNormalize(Calc.Perpendicular(end - start), 2f);

            Player player = level1.Tracker.GetEntity<Player>();

            if (player != null && !player.Dead)
            {
                if (player.CollideLine(start + perpendicular, end + perpendicular)
                    || player.CollideLine(start - perpendicular, end - perpendicular)
                    || player.CollideLine(start, end))
                {
                    // The player is thrown directly away from the beam's centre.
                    player.Die(Vector2.Normalize(player.Center - center));
                }
            }

        }

        public override void Render()
        {
            // Each segment is one sprite width along the angle, and the first sits half a width
            // out. With width 16 and 15 segments, the last is centred 232 px out and the beam
            // spans 240 px.
            Vector2 step = Calc.AngleToVector(angle, sprite.Width);
            Vector2 position = center + step / 2f;
            sprite_first.Rotation = angle;
            sprite_first.RenderPosition = position;
            sprite_first.Render();
            sprite.Rotation = angle;
            for (int i = 1; i < count_sprites; i++)
            {
                position += step;
                sprite.RenderPosition = position;
                sprite.Render();
            }
        }

    }
}
