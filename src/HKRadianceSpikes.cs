/*
 * Spikes that stay harmless until a session flag turns them on, then blink a set number of times
 * before becoming solid. Update watches the flag each frame and calls Activate or Deactivate. The
 * blink state (blink_timer, blink_count, alpha_light) decides when Collidable turns on, and Render
 * draws from that same state. Deactivate also runs in Awake; it turns collision off, starts a 0.2
 * s fade of the blink texture and clears the flag.
 */
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel
{
    /// <summary>
    /// Each entity ID names one of the static loaders below, which fixes the direction passed to
    /// the constructor.
    /// </summary>
    [CustomEntity("BelveRel/HKRadianceSpikesUp = LoadUp", "BelveRel/HKRadianceSpikesDown = LoadDown", "BelveRel/HKRadianceSpikesLeft = LoadLeft", "BelveRel/HKRadianceSpikesRight = LoadRight")]
    [TrackedAs(typeof(Spikes))]
    class HKRadianceSpikes : Spikes
    {
        private Session session;
        private MTexture texture, texture_blink1, texture_blink2;
        private Vector2 texture_del, texture_accet, texture_accet_blink, texture_accet_light;
        private string flag_activate;
        private float blink_period, blink_timer, blink_count, blink_count_max;
        private float alpha_light;
        private int length;
        private bool is_activated, is_show_bottom;

        public HKRadianceSpikes(EntityData data, Vector2 offset, Directions dir) : base(data, offset, dir)
        {
            flag_activate = data.Attr("activateOnFlag", ""); //楔刺激活的flag
            // The direction is appended in lower case, e.g. Up with the default path gives
            // "Evidence02/objects_hk/spikes/gold_up00".
            texture = GFX.Game[data.Attr("texture", "Evidence02/objects_hk/spikes/gold") + "_" + dir.ToString().ToLower() + "00"];
            texture_blink1 = GFX.Game[data.Attr("textureLight", "Evidence02/objects_hk/spikes/goldblink") + "_" + dir.ToString().ToLower() + "00"];
            texture_blink2 = GFX.Game[data.Attr("textureLight", "Evidence02/objects_hk/spikes/goldblink") + "_" + dir.ToString().ToLower() + "01"];
            blink_count_max = data.Int("blinkCount", 0); //楔刺激活时闪烁次数
            blink_count = blink_count_max;
            blink_period = data.Float("blinkPeriod", 0.2f); //每次楔刺状态改变的闪烁时间
            switch (dir)
            {
                case Directions.Up: //上箭头方向
                    texture_del = new Vector2(8, 0); //纹理单位之间的间距
                    texture_accet = new Vector2(0, -7); //纹理的偏移
                    texture_accet_blink = new Vector2(0, -14);
                    texture_accet_light = new Vector2(0, 2); //激活状态的纹理偏移
                    // One tile per 8 pixels, e.g. a 24-wide spike strip draws 3 tiles spaced by
                    // texture_del.
                    length = (int)Width / 8; //楔刺的个数
                    break;
                case Directions.Down: //下箭头方向
                    texture_del = new Vector2(8, 0);
                    texture_accet = Vector2.Zero;
                    texture_accet_blink = new Vector2(0, -16);
                    texture_accet_light = new Vector2(0, -2);
                    length = (int)Width / 8;
                    break;
                case Directions.Left: //左箭头方向
                    texture_del = new Vector2(0, 8);
                    texture_accet = new Vector2(-8, 0);
                    texture_accet_blink = new Vector2(-16, 0);
                    texture_accet_light = new Vector2(2, 0);
                    length = (int)Height / 8;
                    break;
                case Directions.Right: //右箭头方向
                    texture_del = new Vector2(0, 8);
                    texture_accet = Vector2.Zero;
                    texture_accet_blink = new Vector2(-16, 0);
                    texture_accet_light = new Vector2(-2, 0);
                    length = (int)Height / 8;
                    break;
            }
            base.Depth = data.Int("depth", -9999999);
            // Starts harmless; only the end of the blink sequence in Update turns collision on.
            Collidable = false;
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            session = (scene as Level).Session;
            Deactivate();
        }

        public override void Update()
        {
            base.Update();
            if (!is_activated && session.GetFlag(flag_activate))
            {
                Activate();
            }
            else if (is_activated && !session.GetFlag(flag_activate))
            {
                Deactivate();
            }
            if (is_activated)//激活后
            {
                if (!Collidable)
                {
                    blink_timer += Engine.DeltaTime;
                    // alpha_light toggles between 0 and 1 each period, and every switch to 1 uses
                    // up one blink. For example, with blinkCount 2 and period 0.2 s the count
                    // reaches 1 at 0.2 s and 0 at 0.6 s, and the spikes turn solid then. With the
                    // default blinkCount 0 they still turn solid at the first toggle, after one
                    // period.
                    if (blink_timer >= blink_period)
                    {
                        blink_timer = 0;
                        alpha_light = 1 - alpha_light;
                        if (alpha_light == 1)
                        {
                            if ((blink_count -= 1) <= 0)
                            {
                                Collidable = true;
                                alpha_light = 0;
                            }
                        }
                    }
                }
            }
            else
            {
                if (alpha_light > 0)
                {
                    // Deactivate set alpha_light to 1, so this fades the blink texture out after
                    // every reset.
                    alpha_light -= Engine.DeltaTime / 0.2f; //持续0.2s
                }
            }
        }

        private void Activate() //激活楔刺
        {
            is_activated = true;
            alpha_light = 0;
            blink_count = blink_count_max;
        }

        public void Deactivate() //重置楔刺
        {
            is_activated = false;
            Collidable = false;
            alpha_light = 1;
            // Clearing the flag keeps the next Update from reactivating the spikes at once.
            // Through Awake, it also resets the flag whenever the entity loads.
            session.SetFlag(flag_activate, false);
        }

        public override void Render()
        {
            if (Collidable)
            {
                for (int i = 0; i < length; i++)
                {
                    // Solid tiles are drawn only once collision is on, centred at each tile
                    // position plus the direction's offset.
                    texture.Draw(Position + i * texture_del + texture_accet, new Vector2(0.5f), Color.White);
                }
            }
            if (alpha_light > 0)
            {
                for (int i = 0; i < length; i++)
                {
                    // The blink layer follows alpha_light: it flashes on and off while blinking
                    // and fades after a reset.
                    texture_blink1.Draw(Position + i * texture_del + texture_accet_blink, new Vector2(0.5f), Color.White * alpha_light);
                }
            }
            if (is_activated && !Collidable)
            {
                for (int i = 0; i < length; i++)
                {
                    // A steady lit layer marks spikes that are active but not yet harmful.
                    texture_blink2.Draw(Position + i * texture_del + texture_accet_light, new Vector2(0.5f), Color.White);
                }
            }
        }

        public static Entity LoadUp(Level level, LevelData levelData, Vector2 offset
            , EntityData entityData) => new HKRadianceSpikes(entityData, offset, Directions.Up);
        public static Entity LoadDown(Level level, LevelData levelData, Vector2 offset
            , EntityData entityData) => new HKRadianceSpikes(entityData, offset, Directions.Down);
        public static Entity LoadLeft(Level level, LevelData levelData, Vector2 offset
            , EntityData entityData) => new HKRadianceSpikes(entityData, offset, Directions.Left);
        public static Entity LoadRight(Level level, LevelData levelData, Vector2 offset
            , EntityData entityData) => new HKRadianceSpikes(entityData, offset, Directions.Right);
    }
}
