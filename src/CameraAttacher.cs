/*
 * Eases a camera toward a destination point each frame and adds random shake on both axes. Other
 * code steers it through the setters, and Activate pauses or resumes the movement. A temporary
 * shake set by SetShakingTemp drops by one unit per period until it is back at the level last set
 * by SetShaking.
 */
using Monocle;
using MonoMod.Utils;
using Celeste;
using Microsoft.Xna.Framework;
using MonoMod.Cil;


namespace Celeste.Mod.BelveRel
{
    class CameraAttacher : Entity
    {
        Camera camera;
        Vector2 dest;
        int shaking, shaking_max;   //When calculating camera position, shaking param directly subtracts and adds to x and y coordinates
        float shaking_timer, shaking_period;      //Time period in seconds for gradual recession of the shaking effect (1 unit per period)
        bool is_active;

        public CameraAttacher(Camera camera, Vector2 dest, int shaking = 0, bool is_active = true) : base()
        {
            this.camera = camera;
            this.dest = dest;
            this.shaking = shaking;
            this.is_active = is_active;
        }

        public override void Update()
        {
            base.Update();

            if (is_active && camera != null)
            {
                // Moves 2% of the remaining distance each frame: camera X 0 and dest X 100 give 2,
                // then 3.96. The shake offset is an integer in [-shaking, shaking], since the
                // upper bound of Next is exclusive.
                camera.Position = 0.98f * camera.Position + 0.02f * dest
                                + new Vector2(Calc.Random.Next(-shaking, shaking + 1), Calc.Random.Next(-shaking, shaking + 1));
                if(shaking > shaking_max)
                {
                    shaking_timer += Engine.DeltaTime;
                    if(shaking_timer >= shaking_period)
                    {
                        shaking_timer = 0;
                        shaking -= 1;
                    }
                }
            }
        }

        public void SetDestination(Vector2 value)
        {
            dest = value;
        }
        public Vector2 GetDestination()
        {
            return dest;
        }

        public void SetShaking(int value)
        {
            shaking = value;
            // Sets the baseline that a temporary shake decays back to.
            shaking_max = value;
        }

        public void SetShakingTemp(int value, float period = 0.16f)
        {
            shaking = value;
            shaking_timer = 0;
            shaking_period = period;
        }

        public void Activate(bool value)
        {
            is_active = value;
        }
    }
}
