/*
 * Maps cleared-line counts to new fall delays, read from up to ten numbered lineN fields, each
 * paired with delayN or speedN. Blank, unparsable or zero line counts are skipped. GetNewDelay
 * returns 0 when no entry matches, and a nonzero cycle makes the table repeat.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel.Celestris;

[CustomEntity("BelveRel/CelestrisDifficultyIncreaseEntity")]
internal class CelestrisDifficultyIncreaseEntity : Entity
{
    private Dictionary<int, float> dict_line_delays;
    private int cycle;

    public CelestrisDifficultyIncreaseEntity(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        dict_line_delays = new Dictionary<int, float>();
        for (int i = 0; i < 10; i++)
        {
            string str = data.Attr("line" + i.ToString());
            if (str == "")
                continue;
            if (!int.TryParse(str, out int line))
                continue;
            if (line == 0)
                continue;
            if (float.TryParse(data.Attr("delay" + i.ToString()), out float delay))
            {
                dict_line_delays[line] = delay;
            }
            // Speed takes priority over delay when both are set and is turned into a delay as 15 /
            // speed. For example, speed 20 gives 0.75, the same scale GetCurrentSpeed uses.
            if (float.TryParse(data.Attr("speed" + i.ToString()), out float speed))
            {
                dict_line_delays[line] = 15f / speed;
            }
        }

        cycle = data.Int("cycle");
    }

    public float GetNewDelay(int line)
    {
        if (cycle == 0)
        {
            if (!dict_line_delays.ContainsKey(line))
            {
                return 0;
            }
            return dict_line_delays[line];
        }
        else
        {
            if (!dict_line_delays.ContainsKey((line - 1) % cycle + 1))
            {
                return 0;
            }
            return dict_line_delays[(line - 1) % cycle + 1];
        }
    }
}
