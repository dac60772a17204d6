/*
 * Runs an Arkanoid-style ball: it moves by Speed each frame, bounces off solids, the level's top
 * edge and barrier entities, and is removed when it leaves the level bounds. While board-connected
 * it stays on a circle around the player and launches when Talk is pressed. Wall hits feed
 * CollideWall, which scores and destroys Tetris blocks, breaks cracked floor blocks, and reflects
 * the velocity. Every bounce calls RecalculateTrace, which, while timer_trace is positive,
 * simulates the coming path into mass_trace_points for Render to draw. Added must run before any
 * trace, because it sets level and allocates the point array.
 */
using System;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Helpers;
using FMOD.Studio;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using MonoMod.Utils;
using Celeste.Mod.BelveRel.Celestris;
using MonoMod.RuntimeDetour;

#pragma warning disable CS8618 // Uninitialized field

namespace Celeste.Mod.BelveRel
{
	class ArkanoidBall : Actor
	{
        private Level level;
        private Player player;
        private Vector2 Speed;
        private Sprite sprite;
        /// <summary>
        /// Holds 80 predicted positions, one per three simulated frames. It is null until Added
        /// runs.
        /// </summary>
        private Vector2[] mass_trace_points;
        private Color color_trail;

        /// <summary>
        /// This is the launch magnitude; Speed holds the actual velocity and is rescaled to this
        /// value on launch, on a player rebound and in MoveToPosition.
        /// </summary>
        private float speed;
        private float connect_radius;
        private float angle_del;
        /// <summary>
        /// timer_reflect is the rebound cooldown, timer_trace is the seconds left of path preview,
        /// and ttl is the lifetime that only counts down when floor damage is off.
        /// </summary>
        private float timer_reflect, timer_trace, ttl;
        private int trace_length;

        private bool is_board_connected;
        private bool is_can_damage_floor;
        private bool is_show_help;
        
        /// <summary>
        /// This constructor makes a player-held ball: it starts connected with zero Speed, and the
        /// first Update gives Speed its aiming direction.
        /// </summary>
        public ArkanoidBall(Vector2 position, float speed = 150f, float connect_radius = 16f, bool is_show_help = false, bool is_can_damage_floor = true) : base(position)
        {
            this.Speed = Vector2.Zero;
            this.color_trail = Color.OrangeRed;
            this.is_show_help = is_show_help;
            this.is_can_damage_floor = is_can_damage_floor;
            Depth = -9999995;
            Collider = new Hitbox(4f, 4f, -2f, -2f);
            angle_del = 72f;
            this.speed = speed;
            this.connect_radius = connect_radius;
            is_board_connected = true;
        }
        
        /// <summary>
        /// This constructor makes a free ball whose magnitude is taken from the given velocity, so
        /// it starts moving at once.
        /// </summary>
        public ArkanoidBall(Vector2 position, Vector2 speed, bool is_can_damage_floor = false, float ttl = 45f) : base(position)
        {
            this.Speed = speed;
            this.color_trail = Color.Yellow;
            this.is_can_damage_floor = is_can_damage_floor;
            Depth = -9999995;
            Collider = new Hitbox(4f, 4f, -2f, -2f);
            angle_del = 72f;
            this.speed = speed.Length();
            this.ttl = ttl;
            is_board_connected = false;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = SceneAs<Level>();
            mass_trace_points = new Vector2[80];
            player = level.Tracker.GetEntity<Player>();
            sprite = GFX.SpriteBank.Create(is_can_damage_floor ? "BelveRel_ArkanoidBall" : "BelveRel_ArkanoidBallSmall");
            // When floor damage is off, this branch uses the small sprite at 0.75 scale and resets
            // the trail colour to OrangeRed, which replaces the Yellow set by the second
            // constructor.
            if(!is_can_damage_floor) {
                this.color_trail = Color.OrangeRed;
                sprite.Scale.X *= 0.75f; sprite.Scale.Y *= 0.75f;
            }
            sprite.SetOrigin(24f, 24f);
            Add(sprite);
        }

        public override void Update()
		{
            base.Update();
            MoveH(Speed.X * Engine.DeltaTime, onCollideH);
			MoveV(Speed.Y * Engine.DeltaTime, onCollideV);

            if(Speed.Y < 0f){
                // This predicts whether the next frame crosses the level's top edge and flips Y
                // first; the top edge has no solid to trigger onCollideV.
                if(Center.Y + Speed.Y * Engine.DeltaTime < level.Bounds.Top){
                    Speed.Y *= -1f;
                    RecalculateTrace();
                }
            }

            TrailManager.Add(this, color_trail, 0.8f, false, false);

            if(!level.IsInBounds(this)){
                RemoveSelf();
            }

            foreach(BadelineShotBarrier entity in level.Entities.FindAll<BadelineShotBarrier>()){
                // A barrier reflects the ball only when the ball overlaps it and IsApproached
                // accepts this centre and velocity. Vertical barriers flip X and others flip Y.
                if(CollideRect(entity.GetRectangle) && entity.IsApproached(Center, Speed)){
                    Audio.Play("event:/mitaro/arkanoid_block2");
                    level.ParticlesFG.Emit(FinalBossShot.P_Trail, Center, color_trail);
                    entity.AddAlpha(0.2f);
                    if(entity.isVertical) {
                        Speed.X *= -1f;
                    }else{
                        Speed.Y *= -1f;
                    }
                    RecalculateTrace();
                }
            }

            if(is_board_connected){
                if(player != null){
                    Vector2 vec = Center - player.Center;
                    // Calc.Angle gives radians with y pointing down, so the allowed arc runs from
                    // -15 to -165 degrees, above the player. For example, a ball directly below
                    // sits at +90 degrees, which is above -15 degrees, so it snaps to the right
                    // end of the arc.
                    if(Calc.Angle(vec) > (15 * -MathHelper.Pi / 180)){
                        vec = Calc.AngleToVector(15 * -MathHelper.Pi / 180, 1f);
                    }else if(Calc.Angle(vec) < (165 * -MathHelper.Pi / 180)){
                        vec = Calc.AngleToVector(165 * -MathHelper.Pi / 180, 1f);
                    }
                    Center = player.Center + connect_radius * Vector2.Normalize(vec);
                    // This keeps only a direction in a near-zero Speed, so the ball barely drifts
                    // while held. Launch and the aim dots in Render both normalise it.
                    Speed = 0.01f * Vector2.Normalize(vec);
                    RecalculateTrace();
                }
                if(Input.Talk.Pressed){
                    Speed = this.speed * Vector2.Normalize(Speed);
                    is_board_connected = false;
                    is_show_help = false;
                }
            }else{
                timer_reflect += Engine.DeltaTime;
                // The 0.2 s cooldown stops the ball rebounding again on the next frames while it
                // is still within 16 px of the player.
                if(player != null && timer_reflect >= 0.2f && Vector2.Distance(player.Center, Center) <= 16f){
                    Audio.Play("event:/mitaro/arkanoid_board");
                    // During a trace preview a caught ball reattaches to the player instead of
                    // rebounding straight away from the player's centre.
                    if(timer_trace > 0f){
                        is_board_connected = true;
                        RecalculateTrace();
                    }else{
                        Speed = this.speed * Vector2.Normalize(Center - player.Center);
                    }
                    timer_reflect = 0f;
                }
            }
            
            if(!is_can_damage_floor) {
                ttl -= Engine.DeltaTime;
                if(ttl <= 0f) {
                    RemoveSelf();
                }
            }

            if(timer_trace > 0f){
                timer_trace -= Engine.DeltaTime;
                // When the preview runs out while the ball is held, the ball launches by itself in
                // its aimed direction.
                if(timer_trace <= 0f && is_board_connected){
                    Speed = this.speed * Vector2.Normalize(Speed);
                    is_board_connected = false;
                }
            }

            sprite.Rotation += angle_del * Engine.DeltaTime;
		}

        protected virtual void onCollideH(CollisionData data)
		{
            CollideWall(data.Hit, data.Direction, false);
		}
		
		protected virtual void onCollideV(CollisionData data)
		{
            CollideWall(data.Hit, data.Direction, true);
		}

        /// <summary>
        /// This does nothing while the ball is held, so the ball sits against walls without
        /// bouncing or scoring.
        /// </summary>
        protected virtual void CollideWall(Platform platform, Vector2 direction, bool is_vertical){
            if(!is_board_connected) {
                if(platform is TetrisBlock){
                    bool lifes = (platform as TetrisBlock).GetCountLifes > 0;
                    // The sound event name gets the suffix "2" while the block still has lives
                    // left.
                    Audio.Play("event:/mitaro/arkanoid_block" + (lifes ? "2" : ""));
                }

                if(is_can_damage_floor && platform is TempleCrackedBlock){
                    ArkanoidController.AddFloorBlock(platform as TempleCrackedBlock);
                    (platform as TempleCrackedBlock).Break(Center);
                }

                // Points and destroy counters apply only to fixed blocks or to figure blocks that
                // are not yet fixed. A bonus roll and the 5 s lifetime penalty follow only if
                // Destroy actually finished the block.
                if(platform is TetrisBlockFixed || (platform is TetrisBlockFigure && !(platform as TetrisBlock).isFixed)){
                    GameController.AddPoints(10);
                    BelveRelModule.Instance.SaveData.CelestrisTotalBlocksDestroyedBaddy ++;
                    BelveRelModule.Instance.Session.CelestrisTotalBlocksDestroyedBaddy ++;
                    (platform as TetrisBlock).Destroy();
                    if((platform as TetrisBlock).isDestroyed){
                        if(ArkanoidController.CheckBonusChance())
                            level.Add(new ArkanoidBonus(platform.Center, ArkanoidController.GetRandomBonusType()));
                        if(!is_can_damage_floor) ttl -= 5f;
                    }
                }

                // This undoes one frame of motion so the ball leaves the wall before its velocity
                // flips.
                Center -= Speed * Engine.DeltaTime;
                if(is_vertical) {
                    Speed.Y *= -1f;
                }else{
                    Speed.X *= -1f;
                }
                RecalculateTrace();
            }
        }

        public override void Render()
        {
            base.Render();

            if(is_board_connected) {
                // This draws 8 aim dots 12 px apart along the held direction, reaching 96 px out.
                Vector2 vec = 12f * Vector2.Normalize(Speed);
                for(int i = 1; i <= 8; i++){
                    Draw.Rect(Position + i * vec + new Vector2(-1f, -1f), 2f, 2f, Color.OrangeRed);
                }
            }

            if(is_show_help){
                string button = Input.GuiInputController() ? Input.FirstButton(Input.Talk).ToString() : Input.FirstKey(Input.Talk).ToString();
                
                Methods.DrawText(Position + new Vector2(-37f, -23f), "Press " + button + " to release", Color.White);
            }
            
            if(timer_trace > 0f && mass_trace_points != null) {
                for(int i = 0; i < trace_length; i++) {
                    // Opacity ramps from 0.12 at the first point towards 0.62 at the last. With
                    // trace_length 40, point 20 gets 0.12 + 0.5 × 20 / 40 = 0.37.
                    Draw.Rect(new Rectangle((int)mass_trace_points[i].X - 1, (int)mass_trace_points[i].Y - 1, 2, 2), Color.Violet * (0.12f + 0.5f * i / trace_length));
                }
            }
        }

        /// <summary>
        /// This steers gradually: it damps the velocity to 83%, adds a 20-unit pull toward the
        /// target, then restores the full magnitude. At speed 150 the velocity becomes 124.5 plus
        /// the pull, and is then rescaled back to 150.
        /// </summary>
        public void MoveToPosition(Vector2 position){
            Speed *= 0.83f;
            Speed += 20f * Vector2.Normalize(position - Position);
            Speed = this.speed * Vector2.Normalize(Speed);
        }

        public void SetTraceTime(float time){
            timer_trace = time;
            RecalculateTrace();
        }

        /// <summary>
        /// This replays Update's motion for 80 × 3 frames of Engine.DeltaTime, covering top-edge,
        /// solid and barrier bounces, and leaves the player rebound out.
        /// </summary>
        public void RecalculateTrace(){
            if(timer_trace <= 0f) return;

            Solid platform;
            Vector2 position = Center, speed = Speed;
            int speed_length_base = 3, speed_length_static = 36;

            trace_length = 0;
            for(int i = 0; i < mass_trace_points.Length; i++){

                for(var j = 0; j < speed_length_base; j++){
                    position += speed * Engine.DeltaTime;

                    if(speed.Y < 0f){
                        if(position.Y + speed.Y * Engine.DeltaTime < level.Bounds.Top){
                            speed.Y *= -1f;
                            // The preview is cut at the first bounce that happens at point 36 or
                            // later. Earlier bounces stay inside the full preview.
                            if(i >= speed_length_static && trace_length == 0) trace_length = i;
                        }
                    }

                    // The hitbox is centred on Position, so Center and Position coincide, and
                    // testing the collider at this centre point is valid.
                    platform = CollideFirst<Solid>(position);
                    if(platform != null){
                        position -= speed * Engine.DeltaTime;
                        // After stepping back, a point within the solid's horizontal span that is
                        // above or below it reflects Y. Any other point reflects X.
                        if(platform.Left < position.X && position.X < platform.Right) {
                            if(platform.Bottom < position.Y || position.Y < platform.Top) {
                                speed.Y *= -1f;
                            }
                            else {
                                speed.X *= -1f;
                            }
                        }
                        else {
                            speed.X *= -1f;
                        }
                        if(i >= speed_length_static && trace_length == 0) trace_length = i;
                    }else{
                        foreach(BadelineShotBarrier entity in level.Entities.FindAll<BadelineShotBarrier>()){
                            if(entity.GetRectangle.Contains((int)position.X, (int)position.Y) && entity.IsApproached(position, speed))
                            {
                                if(entity.isVertical) {
                                    speed.X *= -1f;
                                }else{
                                    speed.Y *= -1f;
                                }
                            }
                        }
                    }
                }
                mass_trace_points[i] = position;
            }

            // If no late bounce cut the path, all 80 points are shown.
            if(trace_length == 0) trace_length = mass_trace_points.Length;
        }

        public Vector2 GetSpeed{
            get{ return Speed; }
        }

        public bool isCanDamageFloor{
            get{ return is_can_damage_floor; }
        }
    }
}
