/*
 * Steers a holdable object that is flying back to the player so that it lands near this trigger's
 * bottom centre. Update picks the first IHoldable inside the trigger that is in the GoesToPlayer
 * state. It corrects that object's horizontal speed at once and then every 0.16 s while the object
 * is airborne. The trigger removes itself once the object passes the bottom, is held, settles near
 * the target, or drifts outside the trigger's sides.
 */
using System;
using System.Linq;
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Portaline;
using Microsoft.Xna.Framework;
using Monocle;


namespace Celeste.Mod.BelveRel
{
    [CustomEntity("BelveRel/HoldableGravityTrigger")]
    internal class ObjectGravityTrigger : Trigger
    {
        private Level level;
        private IHoldable holdable;
        private float timer, period, power;

        public ObjectGravityTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            period = 0.16f;
            power = data.Float("power", 0.24f);
            timer = 0f;
        }
        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = scene as Level;
        }
        public override void Update()
        {
            base.Update();
            if(holdable == null)
            {
                // Only a holdable whose centre lies inside the trigger while it returns to the
                // player is captured. Once set, holdable is not searched for again.
                holdable = level.Entities.FindAll<IHoldable>().Where(t => t.GetState == HoldableState.GoesToPlayer && CollidePoint(t.Center)).FirstOrDefault();
                if (holdable != null)
                {
                    // The first correction uses MoveObjectToBottom's default 0.24 factor, not the
                    // map's power value.
                    MoveObjectToBottom(holdable);
                }
            }
            if (holdable != null)
            {
                // Any one of these ends the trigger: below the bottom edge, picked up, within 4
                // pixels of the target at a speed of 10 or less, or more than 4 pixels outside the
                // left or right edge.
                if (holdable.CenterY >= Bottom || holdable.GetState == HoldableState.Holding || (Vector2.Distance(holdable.Center, BottomCenter) <= 4f && holdable.GetSpeed.Length() <= 10f) || !holdable.CenterX.Between(Left - 4f, Right + 4f) || holdable.CenterY >= Bottom + 4f)
                {
                    RemoveSelf();
                    return;
                }
                if(!holdable.OnGround())
                {
                    timer += Engine.DeltaTime;
                    if (timer >= period)
                    {
                        timer = 0f;
                        MoveObjectToBottom(holdable, power);
                    }
                }
            }
        }
        public void MoveObjectToBottom(IHoldable obj, float koefX = 0.24f)
        {
            // The fall time is found by solving a*t^2 + b*t + c = 0, with t counted in frames: a
            // is a constant 320 px/s^2 acceleration over one frame, b is this frame's vertical
            // travel, and c is the signed height above the bottom centre.
            float a = 320f * Engine.DeltaTime * Engine.DeltaTime / 2f;
            float b = obj.GetSpeed.Y * Engine.DeltaTime;
            float c = obj.Center.Y - BottomCenter.Y;
            float D = b * b - 4f * a * c;
            if (D >= 0f)
            {
                float t1 = (-b + (float)Math.Sqrt(D)) / (2f * a);
                float t2 = (-b - (float)Math.Sqrt(D)) / (2f * a);
                float t0 = (t1 != float.NaN && !float.IsInfinity(t1) && t1 > 0f) ? t1 : (t1 != float.NaN && !float.IsInfinity(t1) && t2 > 0f) ? t2 : 0f;
                if(t0 <= 0f || t0 == float.NaN || float.IsInfinity(t0))
                {
                    RemoveSelf();
                }
                // The speed needed to close the horizontal gap in t0 frames is blended with the
                // current X speed. For example, with koefX 0.24 the result is 24% of the needed
                // speed plus 76% of the old speed, and the Y speed is left unchanged.
                float app_speedX = (BottomCenter.X - obj.Center.X) / (t0 * Engine.DeltaTime) * koefX + obj.GetSpeed.X * (1f - koefX);
                obj.GetSpeed = new Vector2(app_speedX, obj.GetSpeed.Y);
            }
        }
    }
}
