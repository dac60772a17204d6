using System;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;
using Celeste;

namespace Celeste.Mod.BelveRel.Celestris
{
    /// <summary>
    /// A fixed grid block, either placed from a map or created in code. It is drawn as a framed
    /// cell or as a colored tile, and can be required for goals, indestructible, or pulsing.
    /// </summary>
    [CustomEntity( "BelveRel/TetrisBlockFixed" )]
    internal class TetrisBlockFixed : TetrisBlock
	{
        private MTexture texture;
        private Color texture_color;
        private float alpha;
        private float alpha_sin;
        private char tile_id;
        private bool is_indestructible;
        private bool is_separative;
        
        public TetrisBlockFixed( EntityData data, Vector2 offset ) : base( data, offset )
        {	
            // A separative block draws its own frame and uses tile '~'. A non-separative block
            // maps its color name to a tile letter so the grid's tile grid draws it, with unknown
            // names giving 'A'.
            this.is_separative = data.Bool( "separative", true );
            this.tile_id = '~';
            if ( !this.is_separative )
            {
                switch ( data.Attr("color"))
                {
                    case "White": this.tile_id = 'A'; break;
                    case "Red": this.tile_id = 'C'; break;
                    case "Orange": this.tile_id = 'D'; break;
                    case "Yellow": this.tile_id = 'E'; break;
                    case "Green": this.tile_id = 'F'; break;
                    case "Blue": this.tile_id = 'H'; break;
                    case "DeepBlue": this.tile_id = 'I'; break;
                    case "Violet": this.tile_id = 'J'; break;
                    default: this.tile_id = 'A'; break;
                }
            }

            this.color = Methods.GetColorFromString( data.Attr( "color" ) );
            this.is_require_destroy = data.Bool( "requiredDestroy", false );
            this.is_indestructible = data.Bool( "indestructible", false );
            this.is_fixed = true;

            this.alpha = 1f;
        }

        public TetrisBlockFixed( CelestrisGridEntity grid, int cx, int cy, string color, bool is_require_destroy ) :
            base( grid, cx, cy, BlockVisual.Normal )
        {
            this.color = Methods.GetColorFromString( color );
            this.is_require_destroy = is_require_destroy;
            this.is_fixed = true;
            this.alpha = 1f;
        }

        public override void Awake( Scene scene )
        {
            base.Awake( scene );

            if ( this.grid != null ) 
            {
                // Only blocks inside the grid's bounds are registered and drawn into the tile
                // grid.
                if ( this.grid.isInBounds( this.GetCX, this.GetCY ) ) 
                {
                    this.grid.AddBlock( this, this.tile_id ); 
                    this.grid.CreateTilegrid(); 
                }

                // The pulse phase depends on the cell, so neighbouring blocks pulse out of step.
                // Cell (3,2) starts at 12 + 0.99 - 0.96 = 12.03.
                this.alpha_sin = 12f + 0.33f*this.GetCX - 0.48f*this.GetCY;

                if ( this.is_require_destroy )
                {
                    this.texture = GFX.Game[ "Evidence02/objects_celestris/" + ( this.grid.GetCellSize == 2 ? "texture_destroy02" : "texture_destroy01" ) ];
                    // On size-2 grids the overlay is drawn in white, on size-1 grids in the
                    // block's color.
                    this.texture_color = this.grid.GetCellSize == 2 ? Color.White : this.color;
                }
            }
        }

        public override void Update()
        {
            base.Update();

            if ( this.is_require_destroy )
            {
                this.alpha_sin += 3f*Engine.DeltaTime;
                this.alpha = 0.6f + 0.4f*(float)Math.Sin( this.alpha_sin );
            }
        }

        /// <summary>
        /// Drawn in this order: the frame (a black square with a 1-pixel colored outline set one
        /// pixel in), then the overlay, and last base.Render so the life markers end up on top.
        /// </summary>
        public override void Render()
		{
            if ( this.is_separative )
            {
                Draw.Rect( Left, Top, Width, Height, Color.Black );
                Draw.HollowRect( Left+1f, Top+1f, Width-2f, Height-2f, this.color );
            }

            if ( this.is_require_destroy )
                this.texture.Draw( Position, Vector2.Zero, this.texture_color * this.alpha );

            base.Render();
        }

        public override void Destroy()
        {
            // Indestructible blocks ignore every destroy call, including ActualDestroy and nail
            // hits.
            if ( !this.is_indestructible )
            {
                base.Destroy();
                // The block leaves the grid once it is destroyed, separative or not.
                if ( this.is_destroyed && this.grid != null ) { this.grid.RemoveBlock( this ); this.grid.CreateTilegrid(); }
            }
        }

        /// <summary>
        /// An indestructible block is always a plain wall. Otherwise only a destroy charge breaks
        /// it; dashes never move it, and Badeline's power does not affect it here.
        /// </summary>
        protected override DashCollisionResults onDashCollide( Player player, Vector2 dir )
        {
            if ( this.is_indestructible ) return DashCollisionResults.NormalCollision;

            if ( DashRefillBlockDestroy.HasDashes() )
            {
                BelveRelModule.Instance.SaveData.CelestrisTotalBlocksDestroyedRefill += 1;
                BelveRelModule.Instance.Session.CelestrisTotalBlocksDestroyedRefill += 1;
                GameController.AddCountUsedRefills();
                DashRefillBlockDestroy.DecreaseDashCount( 1 );
                Destroy();
                return DashCollisionResults.Ignore;
            }

            return DashCollisionResults.NormalCollision;
        }
    }
}
