using System;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste;

namespace Celeste.Mod.BelveRel.Celestris
{
    /// <summary>
    /// A block that belongs to a falling figure, or that stays in the grid once fixed. Dashing into
    /// it either uses a destroy charge, gets destroyed by Badeline's power, or controls the figure
    /// it belongs to.
    /// </summary>
    internal class TetrisBlockFigure : TetrisBlock
	{
        private TetrisFigure figure;

        public TetrisBlockFigure( CelestrisGridEntity grid, TetrisFigure figure, BlockVisual visual, Color color, int cx, int cy, int lifes, bool is_fixed ) : 
            base(grid, cx, cy, visual, lifes)
        {
            this.color = color;
            this.figure = figure;
            this.is_fixed = is_fixed;
        }

        /// <summary>
        /// Checks are made in order: a refill charge first, then Badeline's shooting power, which
        /// only affects blocks that are not fixed. If neither applies, the dash controls the
        /// figure.
        /// </summary>
        protected override DashCollisionResults onDashCollide( Player player, Vector2 dir )
        {
            // refill
            if ( DashRefillBlockDestroy.HasDashes() )
            {
                BelveRelModule.Instance.SaveData.CelestrisTotalBlocksDestroyedRefill += 1;
                BelveRelModule.Instance.Session.CelestrisTotalBlocksDestroyedRefill += 1;
                GameController.AddCountUsedRefills();
                DashRefillBlockDestroy.DecreaseDashCount( 1 );
                Destroy();
                return DashCollisionResults.Ignore;
            }
            // baddy with power
            else if ( BelveRelModule.Instance.Session.BadelinePowerShoot > 0 && BelveRelModule.Instance.Session.BadelinePowerAim == 0 && !this.is_fixed )
            {            
                BelveRelModule.Instance.SaveData.CelestrisTotalBlocksDestroyedBaddy += 1;
                BelveRelModule.Instance.Session.CelestrisTotalBlocksDestroyedBaddy += 1;
                Destroy();
                return DashCollisionResults.Ignore;
            }

            // if fixed, just rebound
            if ( this.is_fixed || this.figure == null || !this.grid.isCanMoveFigures ) return DashCollisionResults.NormalCollision;

            // move figure is can
            if ( TetrisController.isCanMoveFigure() )
            {
                // The player gets the dash back, so the figure can be controlled by dashing again
                // at once.
                player.RefillDash();

                // A sideways dash moves the figure one cell unless it is falling at speed, a
                // downward dash drops it, and any other dash rotates it. With speed, (1,1) drops
                // the figure and (1,-1) rotates it.
                if ( dir.X != 0f && !this.figure.isOnSpeeds ) this.figure.TryMove( Math.Sign(dir.X), 0, true );
                else if ( dir.Y > 0f ) this.figure.DashDown();
                else this.figure.Rotate();
            }

            return DashCollisionResults.NormalCollision;
        }

        public override void Destroy()
        {
            // A hit that only costs a life leaves the block in its figure or grid.
            if ( this.lifes > 0 ) { this.lifes--; return; }
            
            // remove from figure grid or main grid
            if ( this.figure != null && !this.is_fixed ) { this.figure.RemoveBlock( this ); this.figure.CreateTilegrid(); }
            else if ( this.grid != null ) { this.grid.RemoveBlock( this ); this.grid.CreateTilegrid(); }

            base.Destroy();
        }

        /// <summary>
        /// Detaches the block from its figure. After that, Destroy removes it from the main grid,
        /// and dashing into it no longer moves anything.
        /// </summary>
        public void DestroyFigure()
        {
            this.figure = null;
        }
    }
}
