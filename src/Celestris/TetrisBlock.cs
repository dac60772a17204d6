/*
 * Base class for the square solids that make up the Tetris grid. Each block occupies one cell (cx,
 * cy) of a CelestrisGridEntity, moves between cells through SetCoords, and has a number of lives
 * that absorb hits before it is really destroyed. Destroy counts toward the level's goals, plays
 * the break sound, bursts debris and gives rewards for Badeline's powers. Subclasses change how
 * dashes and destruction behave. When Kelper is loaded, nail hits also destroy blocks.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Celeste;
using Monocle;
using Celeste.Mod.Entities;
using Celeste.Mod.Kelper;

namespace Celeste.Mod.BelveRel.Celestris
{
    internal abstract class TetrisBlock : Solid
	{
        // tetris vars
        private int cx, cy;
        protected CelestrisGridEntity grid;
        protected BlockVisual visual;
        protected Color color;
        protected bool is_fixed;
        protected bool is_require_destroy;
        protected bool is_destroyed;
        protected bool is_count_goal = true;
        protected int lifes;
        protected int max_lifes;

        /// <summary>
        /// For blocks created in code: the cell size comes from the grid and the position from the
        /// cell coordinates.
        /// </summary>
        public TetrisBlock( CelestrisGridEntity grid, int cx, int cy, BlockVisual visual, int lifes = 0 ) : 
            base(grid.GetCellPosition(cx, cy), grid.GetGridSize, grid.GetGridSize, true)
        {
            this.grid = grid;
            this.cx = cx;
            this.cy = cy;
            this.visual = visual;
            this.lifes = lifes;
        }

        /// <summary>
        /// For blocks placed in a map: the size is the grid's cell size when a grid instance
        /// exists, otherwise the entity's own size, and the cell is worked out from the placed
        /// position.
        /// </summary>
        public TetrisBlock( EntityData data, Vector2 offset ) :
            base(data.Position + offset, CelestrisGridEntity.Instance == null ? data.Width : CelestrisGridEntity.Instance.GetGridSize, CelestrisGridEntity.Instance == null ? data.Height : CelestrisGridEntity.Instance.GetGridSize, true)
        {
            this.grid = CelestrisGridEntity.Instance;
            this.cx = CelestrisGridEntity.Instance.GetCX( Position );
            this.cy = CelestrisGridEntity.Instance.GetCY( Position );
            this.visual = BlockVisual.Normal;
            this.lifes = data.Int( "lifes", 0 );
        }

        public override void Added( Scene scene )
        {
            base.Added( scene );

            // Saved here so that Destroy can leave out blocks that started with many lives, even
            // after their lives have been used up.
            this.max_lifes = this.lifes;
            OnDashCollide += onDashCollide;
            // Snaps the block onto its cell, which also aligns blocks placed in a map to the grid.
            SetCoords( this.cx, this.cy, true );


            if (BelveRelModule.KelperLoaded)
            {
                var nailHook = typeof(TetrisBlock).GetMethod("ReflectFromNail", BindingFlags.Static | BindingFlags.NonPublic);
                // Builds an Action delegate over the private static ReflectFromNail and hands it
                // to Kelper as the nail collider's callback.
                var nailDelegate = Delegate.CreateDelegate(typeof(Action<Player, Vector2>), nailHook);
                Add(KelperAPI.CreateNailCollider(nailDelegate));
            }

        }


        /// <summary>
        /// Checks every TetrisBlock in the level, not only the block that owns the collider. It
        /// tests two points 12 pixels ahead of the player's center along dir, 3 pixels apart on
        /// each side, and calls Destroy on any block that contains either point.
        /// </summary>
        private static void ReflectFromNail(Player player, Vector2 dir)
        {
            Level level = player.SceneAs<Level>();
            Vector2 perpendicular = dir.Perpendicular();
            foreach (TetrisBlock block in level.Entities.FindAll<TetrisBlock>())
            {
                if (block.CollidePoint(player.Center + dir * 12f - perpendicular * 3f) ||
                  block.CollidePoint(player.Center + dir * 12f + perpendicular * 3f))
                {
                        block.Destroy();
                    }
                }
        }

        public override void Render()
        {
            base.Render();

            // One life marker is drawn per life above zero. The third marker exists only for
            // size-2 cells, so a block with 3 lives on a size-1 grid shows two. Alien blocks
            // always show the first two markers.
            if ( Visible ) 
            {
                if ( this.lifes > 0 || this.visual == BlockVisual.Alien )
                    GFX.Game[ "Evidence02/objects_celestris/block_life" + ( this.grid.GetCellSize == 1 ? "small" : "" ) + "0" ].DrawCentered( this.Center, this.color );

                if ( this.lifes > 1 || this.visual == BlockVisual.Alien )
                    GFX.Game[ "Evidence02/objects_celestris/block_life" + ( this.grid.GetCellSize == 1 ? "small" : "" ) + "1" ].DrawCentered( this.Center, this.color );

                if ( this.lifes > 2 && this.grid.GetCellSize == 2 )
                    GFX.Game[ "Evidence02/objects_celestris/block_life2" ].DrawCentered( this.Center, this.color );
            }
        }

        protected virtual DashCollisionResults onDashCollide( Player player, Vector2 dir )
        {
            return DashCollisionResults.NormalCollision;
        }

        /// <summary>
        /// With is_immediately the block jumps to its new cell. Otherwise it moves through MoveH
        /// and then MoveV, so as a Solid it carries or pushes actors along the way.
        /// </summary>
        public virtual void SetCoords( int cx, int cy, bool is_immediately = false )
        {
            this.cx = cx;
            this.cy = cy;

            if ( is_immediately )
            {
                this.Position = this.grid.GetCellPosition( cx, cy );
            }
            else
            {
                Vector2 dest = this.grid.GetCellPosition( cx, cy );

                this.MoveH(dest.X - base.Position.X);
                this.MoveV(dest.Y - base.Position.Y);
            }
        }

        /// <summary>
        /// Moves by a cell offset, always through the non-immediate path.
        /// </summary>
        public void Move( int dx, int dy )
        {
            this.SetCoords( this.cx + dx, this.cy + dy );
        }

        public virtual void Destroy()
        {
            // Each call made while the block has lives removes one life and nothing else. A block
            // with 2 lives is destroyed on the third call.
            if ( this.lifes > 0 ) { this.lifes--; return; }
            // Guards against counting goals, playing sounds or spawning rewards twice for the same
            // block.
            if ( this.is_destroyed ) return;

            this.is_destroyed = true;

            // Blocks that started with more than 10 lives do not count toward the destroy-blocks
            // goals, nor does a block broken because it could not be placed.
            if ( this.max_lifes <= 10 && this.is_count_goal )
            {
                if (GameController.GoalType() == GoalEnum.DestroyBlocks || GameController.GoalType() == GoalEnum.FinalBattlePhase1)
                    GameController.AddGoalCurrent( 1f, true );
            }

            if ( this.is_require_destroy && this.is_count_goal && GameController.GoalType() == GoalEnum.DestroyBlocksRequired )
                GameController.AddGoalCurrent( 1f, true );

            // sound
            int v = FuckingBreakSoundController.GetValue();
            // A positive value selects a numbered break sound whose suffix is formatted with two
            // digits, so 3 becomes "03"; otherwise the default sound plays.
            if ( v > 0 ) Audio.Play( "event:/mitaro/wall_break_dirt" + v.ToString( "00" ), this.Center );
            else Audio.Play( "event:/game/general/wall_break_dirt", this.Center );
            
            // Debris appears when the visual-effects setting is on, or when Badeline has no powers
            // and the goal is neither FinalBattlePhase1 nor Time. It gives one piece when powers
            // are active or cells are small, otherwise four.
            if ( BelveRelModule.Settings.TetrisVisualEffects || ( !BaddySuperpowersEntity.isHavePowers() && GameController.GoalType() != GoalEnum.FinalBattlePhase1 && GameController.GoalType() != GoalEnum.Time ) ) 
                CrystalDebris.Burst( this.Center, this.color, false, ( BaddySuperpowersEntity.isHavePowers() || this.grid.GetCellSize == 1 ) ? 1 : 4);

            if ( BaddySuperpowersEntity.isHavePowers() ) 
            { 
                BaddySuperpowersEntity baddy = this.SceneAs<Level>().Tracker.GetEntity<BaddySuperpowersEntity>();
                if (baddy != null)
                {
                    // While Badeline has powers, each destroyed block either drops a power item or
                    // adds to her power counter.
                    if ( baddy.GenerateBItems ) 
                        this.SceneAs<Level>().Add( new BaddyPowerItem( this.Center ) );
                    else 
                        baddy.AddPowerCounter();
                }
            }

            RemoveSelf();
        }

        public void ActualDestroy( bool is_count_goal = true )
        {
            // Clearing the lives makes this call destroy the block at once. With is_count_goal set
            // to false, the block counts toward none of the goals.
            this.lifes = 0;
            this.is_count_goal = is_count_goal;
            Destroy();
        }

        public bool isFixed
        {
            get { return this.is_fixed; }
            set { this.is_fixed = value; }
        }

        public bool isRequireDestroy
        {
            get { return this.is_require_destroy; }
            set { this.is_require_destroy = value; }
        }

        public bool isDestroyed
        {
            get { return this.is_destroyed; }
        }

        public CelestrisGridEntity GetGrid
        {
            get { return this.grid; }
        }

        public int GetCX
        {
            get { return this.cx; }
        }

        public int GetCY
        {
            get { return this.cy; }
        }

        public int GetCountLifes
        {
            get { return this.lifes; }
        }
    }
}
