using System;
using Microsoft.Xna.Framework;
using Celeste;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.BelveRel.Celestris
{
    [CustomEntity( "BelveRel/TetrisBlockDream" )]
    internal class TetrisBlockDream : TetrisBlock
	{
        private DreamBlock dreamblock;
        private MTexture texture;
        private float alpha;
        private float alpha_sin;

        
        /// <summary>
        /// Placed from a map; always fixed, and can be marked as a block that must be destroyed.
        /// </summary>
        public TetrisBlockDream( EntityData data, Vector2 offset ) : base( data, offset )
        {	
            this.is_require_destroy = data.Bool( "requiredDestroy", false );
            this.is_fixed = true;
        }

        /// <summary>
        /// Places a DreamBlock on the block's cell and registers the block in the grid with tile
        /// '~'. The block itself is made non-collidable, so the player only touches the dream
        /// block. Its Depth is set just in front of the dream block so the overlay draws on top.
        /// </summary>
        public override void Awake( Scene scene )
        {
            base.Awake( scene );

            if ( this.grid != null ) 
            {
                scene.Add( this.dreamblock = new DreamBlock( base.Position, this.grid.GetGridSize, this.grid.GetGridSize, null, false, false, false ) );
                this.texture = GFX.Game[ "Evidence02/objects_celestris/" + ( this.grid.GetCellSize == 2 ? "texture_destroy02" : "texture_destroy01" ) ];
                this.Collidable = false;
                this.grid.AddBlock( this, '~' );

                this.alpha = 1f;
                if ( this.Depth > this.dreamblock.Depth - 1 ) this.Depth = this.dreamblock.Depth - 1;
            }
        }

        public override void Removed( Scene scene )
		{
            base.Removed( scene );

            // The dream block was added to the scene separately, so it is removed together with
            // this block.
            scene.Remove( this.dreamblock );
        }

        public override void Update()
        {
            base.Update();

            if ( this.is_require_destroy )
            {
                this.alpha_sin += 3f*Engine.DeltaTime;
                // The overlay alpha pulses between 0.2 and 1.0.
                this.alpha = 0.6f + 0.4f*(float)Math.Sin( this.alpha_sin );
            }
        }

        public override void Render()
		{
            base.Render();

            if ( this.is_require_destroy )
                this.texture.Draw( Position, Vector2.Zero, Color.White * this.alpha );
        }

        /// <summary>
        /// The dream block is null during the SetCoords call made from Added, because it is only
        /// created in Awake. After that it is kept on the same cell.
        /// </summary>
        public override void SetCoords( int cx, int cy, bool is_immediately = false )
        {
            base.SetCoords( cx, cy, is_immediately );

            if ( this.dreamblock != null ) 
                this.dreamblock.Position = this.grid.GetCellPosition( cx, cy );
        }
    }
}
