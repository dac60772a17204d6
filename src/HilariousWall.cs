/*
 * Places a solid and a dash-block tile body once, when the room wakes. This happens only if the
 * save data's completion flags contain the configured flag, or only if they don't when reversed is
 * set. The entity then removes itself, so the check is not repeated while the room stays loaded.
 */
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;


namespace Celeste.Mod.BelveRel
{
    [CustomEntity("BelveRel/HilariousWall")]
    class HilariousWall : Entity
    {
        Level level;
        Solid solid;
        DashBlock block;
        string flag;
        bool is_reversed;

        public HilariousWall(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            flag = data.Attr("flag", "");
            is_reversed = data.Bool("reversed", false);

            solid = new Solid(Position, data.Width, data.Height, true);
            block = new DashBlock(Position, data.Char("tiletype", '3'), data.Width, data.Height, data.Bool("blendIn", false), true, false, default(EntityID));
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            level = scene as Level;

            bool is_pass = BelveRelModule.Instance.SaveData.CelestrisCompletionFlags.Contains(flag);
            if (is_reversed)
                is_pass = !is_pass;

            if (is_pass)
            {
                level.Add(solid);
                level.Add(block);
            }
            // Runs whether or not the wall was added; the added solid and block stay in the level
            // on their own.
            RemoveSelf();
        }
    }
}
