/*
 * Sets the speed of track platforms that overlap the trigger's area. It collects all
 * TrackPlatforms when it wakes. From then on, every frame, it gives each overlapping platform the
 * configured speed. With oneUse set it removes itself after the first overlap.
 */
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline;

[CustomEntity("Portal/MovingPlatformSetSpeedTrigger")]
class MovingPlatformSetSpeedTrigger : Trigger
{
    private System.Collections.Generic.List<TrackPlatform> list_platforms;
    private Rectangle rect;
    private float speed;
    private bool is_one_use;
    private bool is_platform_only;
    public MovingPlatformSetSpeedTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        // The area is built from the map position plus the room offset, so it is in level
        // coordinates like the platforms it is checked against.
        rect = new Rectangle((int)(data.Position.X + offset.X), (int)(data.Position.Y + offset.Y), data.Width, data.Height);
        speed = data.Float("platformSpeed", 0f);
        is_one_use = data.Bool("oneUse", false);
    }
    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        // Only platforms present at Awake are checked; any added later are never given the speed.
        list_platforms = (scene as Level).Entities.FindAll<TrackPlatform>();
    }
    public override void Update()
    {
        base.Update();
        foreach (TrackPlatform item in list_platforms)
        {
            if (item.CollideRect(rect))
            {
                // This repeats every frame while a platform overlaps, so a platform that changes
                // its own speed is reset each frame it stays in the area.
                item.SetSpeed(speed);
                if (is_one_use)
                {
                    RemoveSelf();
                }
            }
        }
    }
}
