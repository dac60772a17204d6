/*
 * Adds or removes a solid collider together with a dash-block tile body, optionally after a delay.
 * It is driven either by a session flag or by direct Activate calls. is_flag_active holds the
 * wanted state and is_activated the current one; while they differ, Update counts timer down and
 * then Appear applies the wanted state. With a flag set, Activate only writes the session flag and
 * Update picks up the change on its next pass.
 */
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;


namespace Celeste.Mod.BelveRel
{
    [CustomEntity("BelveRel/FlagTriggerSolidPlatform")]
    class FlagTriggerSolidPlatform : Entity
    {
        Level level;
        Solid solid;
        DashBlock block;
        string flag_activate;

        float timer;    //If >0 then count down to either appear or disappear
        float delay_activate, delay_deactivate;
        bool is_activated, is_flag_active;
        bool is_activate_from_start;

        public FlagTriggerSolidPlatform(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            flag_activate = data.Attr("flag", "");

            delay_activate = data.Float("appearDelay", 0);
            delay_deactivate = data.Float("disappearDelay", 0);

            is_activate_from_start = data.Bool("active", false);

            solid = new Solid(Position, data.Width, data.Height, true);

            block = new DashBlock(Position, data.Char("tiletype", '3'), data.Width, data.Height, data.Bool("blendIn", false), false, false, default(EntityID));
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            level = scene as Level;

            if (is_activate_from_start)
            {
                // Goes through Activate, so a flag-driven platform starts by raising its flag
                // rather than appearing directly.
                Activate(true);

                return;
            }

            Appear(false);
        }

        public override void Update()
        {
            base.Update();

            if (flag_activate != "" && is_flag_active != level.Session.GetFlag(flag_activate))//Через флаги
                StartAppear(level.Session.GetFlag(flag_activate));

            if (is_activated != is_flag_active && timer > 0) //Если группа находится в промежуточном состоянии -
            {
                timer -= Engine.DeltaTime; //Ждём, пока оно породится/убьётся

                if (timer <= 0)
                    Appear(is_flag_active);
            }
        }

        public void Activate(bool is_activate)
        {
            if (flag_activate != "")//Через флаги
            {
                level.Session.SetFlag(flag_activate, is_activate);
                return;
            }
            StartAppear(is_activate);
        }

        private void StartAppear(bool is_activate)
        {
            is_flag_active = is_activate;
            timer = is_flag_active ? delay_activate : delay_deactivate;
            // A delay of 0 skips the countdown, because Update only counts while timer > 0. With
            // appearDelay 0.5, the change is applied after about 0.5 s of frames.
            if (timer == 0)
                Appear(is_flag_active);
        }

        private void Appear(bool value)
        {
            is_activated = value;
            if (value)//Фактическое создание/убийство блоков через добавление/удаление. Без визуального эффекта.
            {
                level.Add(solid);
                level.Add(block);
            }
            else
            {
                level.Remove(solid);
                level.Remove(block);
            }
        }
    }
}
