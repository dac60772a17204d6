/*
 * Makes a push button that, once pressed, keeps its signal on for period seconds (1 by default)
 * and turns it off when the countdown ends. Pressing again while it is on refills the timer.
 * Update shows the remaining time on the prompt, turns its pointer and plays ticks that come
 * faster as time runs out.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/PushButtonTimer")]
    internal class PushButtonTimer : PushButton
    {
        //"Кнопка-таймер", отправляет сигнал на period секунд при нажатии на кнопку

        private float timer;
        private float period;

        private float tick_border;
        private bool is_make_sound;

        private bool is_show_time;

        public PushButtonTimer(EntityData data, Vector2 offset):base(data, offset)
        {
            timer = 0;
            period = data.Float("period", 1);
            is_make_sound = data.Bool("makeSound", true);
        }
        public override void Added(Scene scene)
        {
            base.Added(scene);
            // A key-button prompt is repurposed to show time: the key label is dropped and the
            // period text is shown instead.
            is_show_time = talk_component.isKeyButton;
            talk_component.SetIsKeyButton(false);
            if (is_show_time)
            {
                talk_component.SetText(TimeToText(period));
            }
        }

        public override void Update()
        {
            base.Update();

            if(is_activated)
            {
                timer -= Engine.DeltaTime;
                if(timer <= 0)
                {
                    if(is_show_time)
                    {
                        talk_component.SetText("X", false); //Нужно, чтобы сечение таймера исчезло
                    }
                    talk_component.GetUI.SetFixed(false);

                    Deactivate();
                    return;
                }
                else
                {
                    if(is_show_time)
                    {
                        talk_component.SetText(TimeToText(timer), false);
                    }
                    // The pointer angle is the remaining fraction of a full turn, e.g. 1 s left of
                    // 4 gives pi/2.
                    talk_component.SetAnglePointer(MathF.PI * 2 * timer / period);
                }

                // Each time the countdown passes tick_border, a tick plays and the border drops by
                // 1 s above 5, 0.75 s above 2 and 0.5 s below. For period 3 the ticks come at
                // 2.25, 1.5, 1.0 and 0.5.
                if(is_make_sound && timer < tick_border)
                {
                    Audio.Play("event:/portal/Button TickTock");
                    if(tick_border > 5)
                    {
                        tick_border -= 1;
                    }
                    else if(tick_border > 2)
                    {
                        tick_border -= 0.75f;
                    }
                    else
                    {
                        tick_border -= 0.5f;
                    }
                }
            }
        }

        protected override void GetPressAction(Player player)
        {
            if (!is_activated)
                Activate();
            else if(period - timer > 0.1f)
                Audio.Play("event:/portal/Button Arm");
            // Pins the prompt UI during the countdown; Update unpins it when time runs out.
            talk_component.GetUI.SetFixed(true);
            timer = period;
            tick_border = period;
            if(tick_border > 5)
            {
                // The first tick border is the last step-grid value below the period, e.g. 7 for
                // period 7.5, 9 for 10 and 2.25 for 3.
                tick_border = MathF.Ceiling(tick_border) - 1;
            }
            else if(tick_border > 2)
            {
                tick_border = (MathF.Ceiling(tick_border / 0.75f) - 1) * 0.75f;
            }
            else
            {
                tick_border = (MathF.Ceiling(tick_border / 0.5f) - 1) * 0.5f;
            }
        }

        /// <summary>
        /// Only shortens the remaining time, never lengthens it.
        /// </summary>
        public void SetMaxTimer(float value)
        {
            if (timer >= value)
                timer = value;
        }

        string TimeToText(float value)
        {
            return value.ToStringAlternative("0.0");
        }
    }
}
