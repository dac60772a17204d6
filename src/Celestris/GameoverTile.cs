/*
 * Draws a texture on the HUD over the place where a block stood and removes itself once that block
 * has left the level.
 */
using System;
using System.Linq;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste;
using Celeste.Mod.Entities;

namespace Celeste.Mod.BelveRel.Celestris
{
    internal class GameoverTile : Entity
	{
        private Level level;
        private TetrisBlock block;
        private MTexture texture;
        private Vector2 position_level;
        private float scale;
        private int cx, cy;


        public GameoverTile( TetrisBlock block, float scale, string type ) : base()
        {
            this.Tag = Tags.HUD;
            this.block = block;
            this.scale = scale;
            // The block's position is copied once here, so the tile stays where the block stood
            // even if the block moves later.
            this.position_level = block.Position;
            this.texture = GFX.Game[type];
        }

        public override void Added( Scene scene )
		{
			base.Added( scene );
			this.level = scene as Level;
        }		

        public override void Update()
        {
            base.Update();
            // The tile stays only while its block is still in the level.
            if ( this.block == null || !this.level.Contains( this.block ) ) this.RemoveSelf();
        }

		public override void Render()
		{
            // The saved level position is converted to screen coordinates each frame, so the tile
            // follows camera movement.
            this.texture.Draw( Methods.PositionToMouseCoords( this.level, this.position_level ), Vector2.Zero, Color.White, this.scale );
		}
    }
}
