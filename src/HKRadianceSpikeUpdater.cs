/*
 * Cycles four session flags, radiance_spikes1 to radiance_spikes4, through a random run of left,
 * right and border layouts. It runs while its control flag is set, or from the start when enabled
 * is true. Update polls the flag and calls Enable or Disable. Enable starts a coroutine that
 * rewrites the flags every delay seconds, and Disable stops it and clears all four.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel
{
    [CustomEntity("BelveRel/HKRadianceSpikeUpdater")]
    class HKRadianceSpikeUpdater : Entity
    {
        /// <summary>
        /// Last layout chosen: null before the first pass, then left, right or border. Disable
        /// keeps it, so re-enabling continues the chain from it.
        /// </summary>
        public string GetSpikeState => previous_spikes_state;

        private Session session;
        private Coroutine coroutine;
        private string flag, previous_spikes_state;
        private float delay;
        private bool is_enabled, is_enabled_from_start;

        public HKRadianceSpikeUpdater(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            flag = data.Attr("flag"); //控制器激活的flag，用于地图事件控制控制器激活
            is_enabled_from_start = data.Bool("enabled", false); //是否自动激活
            delay = data.Float("delay", 10); //每次楔刺更新外观的间隔
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            session = (scene as Level).Session;
            if (is_enabled_from_start)
            {
                Enable();
            }
        }

        public override void Update()
        {
            base.Update();
            // The flag is checked every 0.1 s of scene time rather than every frame, so a flag
            // change can take up to that long to act.
            if (Scene.OnInterval(0.1f))
            {
                // An updater enabled from start is left running until its flag has been set once.
                if (session.GetFlag(flag)) is_enabled_from_start = false;
                if (!is_enabled && session.GetFlag(flag))
                {
                    Enable();
                }
                else if (is_enabled && !is_enabled_from_start && !session.GetFlag(flag))
                {
                    Disable();
                }
            }
        }

        public void Enable()
        {
            // Without this guard a repeated call would add a second coroutine writing the same
            // flags.
            if (is_enabled)
            {
                return;
            }
            is_enabled = true;
            Add(coroutine = new Coroutine(CoroutineChangeSpikes()));
        }

        public void Disable()
        {
            if (!is_enabled)
            {
                return;
            }
            is_enabled = false;
            if (coroutine != null && coroutine.Active)
            {
                coroutine.Cancel();
            }
            session.SetFlag("radiance_spikes1", false);
            session.SetFlag("radiance_spikes2", false);
            session.SetFlag("radiance_spikes3", false);
            session.SetFlag("radiance_spikes4", false);
        }

        private IEnumerator CoroutineChangeSpikes()
        {
            while (true)
            {
                string state = "left";
                switch (previous_spikes_state) //1/5概率从中间楔刺变成边界楔刺，中间楔刺坚持上一状态的条件下从左变到右，从右变到左的概率都为4/5
                {
                    case null:
                    case "":
                    case "border":
                        state = Calc.Random.Next(0, 2) == 0 ? "left" : "right";//初始激活时随机生成中间楔刺
                        break;
                    case "left":
                        state = Calc.Random.NextDouble() < 0.2f ? "border" : "right";
                        break;
                    case "right":
                        state = Calc.Random.NextDouble() < 0.2f ? "border" : "left";
                        break;
                }
                // Each layout raises two flags: left sets 1 and 2, right sets 3 and 4, border sets
                // 1 and 4. For example, after left a draw of 0.1 gives border, so flags 1 and 4
                // are on and 2 and 3 are off.
                session.SetFlag("radiance_spikes1", state == "border" || state == "left");
                session.SetFlag("radiance_spikes2", state == "left");
                session.SetFlag("radiance_spikes3", state == "right");
                session.SetFlag("radiance_spikes4", state == "border" || state == "right");
                previous_spikes_state = state;
                // Monocle's Coroutine waits a yielded float in seconds, so each layout holds for
                // delay seconds (10 by default).
                yield return delay;
            }
        }
    }
}
