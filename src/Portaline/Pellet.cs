/*
 * Fires PelletShot entities along the pellet's direction through a small state machine in Update.
 * In single mode, Waiting counts down to a shot and then holds in Shoot until the shot is gone or
 * reports back. In multiply mode it stays Waiting and fires again every period. Activate arms the
 * pellet, optionally limited to a number of shots. ShotDead and ShotCatched are reported back from
 * outside and change the state. Render spins three line pairs around the firing axis, faster while
 * it is active. GetDisplayRow formats the state or the remaining shots as text.
 */
using System;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{

    [CustomEntity(new string[]
    {
        "Portal/Pellet"
    })]
    internal class Pellet : Entity
    {
        protected Level level;

        protected Vector2 direction;

        protected Vector2 perp;

        private SignalGetComponent signal;

        private PelletShot shot;

        private float shot_speed;

        private float shot_ttl;

        private float delay;

        protected int shot_create_distance;

        protected bool is_destroy_fixed_figures;

        protected PelletState state;

        protected float timer_shoot;

        protected float timer_shoot_after;

        private bool is_auto;

        private bool is_multiply;

        private bool is_shot_limit;

        private int shot_limit;

        private Image img;

        private VertexLight light;

        private BloomPoint bloom;

        private Color color_lines;

        protected string color_light;

        protected string color_light_shot;

        protected bool is_light_created;

        private float angle_rotate;

        private float angle_rotate_speed;

        public Pellet(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            // The direction read from the data is reversed.
            this.direction = -PortalController.GetVectorFromDirectionAdvanced(data.Attr("direction", ""));
            Pellet pellet = this;
            // Reads the virtual sprite name while still in the base constructor, so subclasses can
            // supply a different sprite.
            Image image = new Image(GFX.Game["Evidence02/objects_portal/pellet/" + this.GetImageFilename]);
            image.Origin = new Vector2(12f, 12f);
            pellet.img = image;
            base.Add(this.img);
            this.shot_speed = data.Int("shotSpeed", 160);
            this.shot_limit = data.Int("shotLimit", 0);
            // "period" is each shot's lifetime in single mode and the time between shots in
            // multiply mode.
            this.shot_ttl = data.Float("period", 12f);
            // Shots appear 8 px ahead of the center. Render also places its lines relative to this
            // distance.
            this.shot_create_distance = 8;
            this.delay = data.Float("delay", 0.4f);
            this.is_light_created = data.Bool("light", false);
            this.color_lines = this.is_light_created ? Color.White : Color.Gray;
            this.color_light = data.Attr("colorLight", "Orange");
            this.color_light_shot = data.Attr("colorLightShot", "Yellow");
            this.signal = new SignalGetComponent(data);
            this.angle_rotate_speed = 0f;
            // A limit of 0 or less means activations are unlimited.
            this.is_shot_limit = (this.shot_limit > 0);
            this.is_auto = data.Bool("auto", true);
            this.is_multiply = data.Bool("multiply", false);
            Pellet pellet2 = this;
            PelletState state;
            // Only an automatic pellet starts armed, and dontActivateOnStart can still turn that
            // off.
            if (this.is_auto && !data.Bool("dontActivateOnStart", false))
            {
                state = PelletState.Waiting;
            }
            else
            {
                state = PelletState.NoSignal;
            }
            pellet2.state = state;
            // A single-mode pellet that starts Waiting fires on its first update. A multiply
            // pellet first waits a full period.
            this.timer_shoot = (this.is_multiply ? this.shot_ttl : 0f);
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            this.level = (scene as Level);
            if (this.is_light_created)
            {
                // Cleared so that CreateLight's guard does not skip creating the light the data
                // asked for.
                this.is_light_created = false;
                this.CreateLight();
            }
            // Also sets the perpendicular and the image rotation that Render relies on, and must
            // run after the light exists so the light gets positioned too.
            this.SetAngle(Calc.Angle(this.direction));
        }

        public override void Update()
        {
            base.Update();
            // Catched freezes the state machine. The spin still applies at its current speed.
            if (this.state != PelletState.Catched)
            {
                this.timer_shoot_after += Engine.DeltaTime;
                PelletState pelletState = this.state;
                switch (pelletState)
                {
                    case PelletState.NoSignal:
                        if (this.angle_rotate_speed > 0f)
                        {
                            // Slows the spin by 2 per second while idle.
                            this.angle_rotate_speed -= 2f * Engine.DeltaTime;
                        }
                        break;
                    case PelletState.Waiting:
                        this.timer_shoot -= Engine.DeltaTime;
                        // Speeds the spin up toward 1.1, which becomes 1.1π rad/s once multiplied
                        // below.
                        if (this.angle_rotate_speed < 1.1f)
                        {
                            this.angle_rotate_speed += 2f * Engine.DeltaTime;
                        }
                        if (this.timer_shoot <= 0f)
                        {
                            // Single mode holds in Shoot until the shot is gone or reports back.
                            // Multiply mode only restarts the period timer.
                            if (!this.is_multiply)
                            {
                                this.state = PelletState.Shoot;
                            }
                            else
                            {
                                this.timer_shoot = this.shot_ttl;
                            }
                            this.timer_shoot_after = 0f;
                            // Multiply shots get a 9999 s lifetime. The pellet passes itself to
                            // each shot.
                            this.level.Add(this.shot = new PelletShot(this, base.Center + this.direction * shot_create_distance, this.direction * this.shot_speed, this.is_multiply ? 9999f : this.shot_ttl, this.color_light_shot, this.is_light_created, this.is_destroy_fixed_figures));
                        }
                        break;
                    case PelletState.Shoot:
                        if (this.angle_rotate_speed < 1.1f)
                        {
                            this.angle_rotate_speed += 2f * Engine.DeltaTime;
                        }
                        // An automatic pellet re-arms after the delay once its shot is no longer
                        // in the level.
                        if (this.is_auto && !Enumerable.Contains<Entity>(this.level, this.shot))
                        {
                            this.state = PelletState.Waiting;
                            this.timer_shoot = this.delay;
                        }
                        break;
                }
            }
            this.angle_rotate += this.angle_rotate_speed * MathHelper.Pi * Engine.DeltaTime;
        }

        public override void Render()
        {
            for (int i = 0; i < 3; i++)
            {
                // The three pairs are 120° apart in phase. Each point swings along the
                // perpendicular with the sine of its phase.
                float angle = this.angle_rotate + 2 * (float)i * MathHelper.Pi / 3f;
                // With a distance of 8, the points sit 10 px behind, 5 px behind and 6 px ahead of
                // the center along the direction.
                Vector2 a = base.Center + (this.shot_create_distance - 18) * this.direction + 4f * (float)Math.Sin((double)angle) * this.perp;
                Vector2 b = base.Center + (this.shot_create_distance - 13) * this.direction + 11f * (float)Math.Sin((double)angle) * this.perp;
                Vector2 c = base.Center + (this.shot_create_distance - 2) * this.direction + 8f * (float)Math.Sin((double)angle) * this.perp;
                Draw.Line(a, b, this.color_lines, 1f);
                Draw.Line(b, c, this.color_lines, 1f);
            }
            base.Render();
        }

        public virtual void Activate()
        {
            // Ignored while Catched or once a positive limit has run out. Nothing in this class
            // leaves Catched again.
            if (this.state == PelletState.Catched || (this.is_shot_limit && this.shot_limit <= 0))
            {
                return;
            }
            // In single mode, any shot still out is removed, so only one exists at a time.
            if (!this.is_multiply && this.shot != null)
            {
                this.shot.RemoveSelf();
            }
            this.state = PelletState.Waiting;
            this.timer_shoot = this.delay;
            if (this.is_shot_limit)
            {
                // With shotLimit 2, two activations are accepted and later ones are ignored. The
                // automatic start does not use up a shot.
                this.shot_limit--;
            }
        }

        public void ShotDead()
        {
            if (!this.is_multiply)
            {
                // An automatic pellet goes back to waiting for the delay. A manual one returns to
                // NoSignal until Activate is called.
                this.state = (this.is_auto ? PelletState.Waiting : PelletState.NoSignal);
                this.timer_shoot = this.delay;
            }
        }

        public void ShotCatched()
        {
            if (!this.is_multiply)
            {
                this.state = PelletState.Catched;
            }
        }

        public virtual void CreateLight()
        {
            // Repeated calls do nothing, so only one light and one bloom are ever added.
            if (this.is_light_created)
            {
                return;
            }
            base.Add(this.light = new VertexLight(Methods.GetColorFromString(this.color_light), 1f, 24, 48));
            base.Add(this.bloom = new BloomPoint(0.4f, 24f));
            this.is_light_created = true;
        }

        public virtual void SetAngle(float angle)
        {
            this.direction = Calc.AngleToVector(angle, 1f);
            this.perp = Calc.Perpendicular(this.direction);
            this.img.Rotation = angle;
            if (this.light != null)
            {
                // Keeps the light and bloom 4 px forward along the firing direction.
                this.light.Position = 4f * this.direction;
                this.bloom.Position = 4f * this.direction;
            }
        }

        public virtual string GetDisplayRow(string type, string format)
        {
            // Returns the shots left before any state text. Unlimited pellets show their
            // non-positive limit.
            if (type == "CountShots")
            {
                return this.shot_limit.ToString(format);
            }
            switch (this.state)
            {
                case PelletState.NoSignal:
                    return "--";
                case PelletState.Waiting:
                    return "- ";
                case PelletState.Catched:
                    return "**";
                case PelletState.Shoot:
                    // Shows the current shot's lifetime rounded to the nearest whole second and
                    // capped at 99, so 12.4 shows 12 and 12.6 shows 13.
                    return Math.Min(99, (int)(this.shot.GetLifetime + 0.5f)).ToString(format);
                default:
                    return "??";
            }
        }

        protected virtual string GetImageFilename { get { return "idle"; } }
        // The direction's angle in radians, kept in step with SetAngle.
        public float GetAngle { get { return Calc.Angle(this.direction); } }
        public SignalGetComponent GetSignalComponent { get { return this.signal; } }
    }
}
