/*
 * Describes one piece to spawn: its figure type, its color, and whether it is flipped horizontally
 * or vertically. Flip choices and colors may be drawn at random from the shared figure generator.
 */
using System;

namespace Celeste.Mod.BelveRel.Celestris
{
    internal class FigurePrototype
    {
        public FigureEnum type;
        public FigureColorEnum color;
        public bool is_flip_horiz;
        public bool is_flip_vert;

        /// <summary>
        /// Flips are drawn only when is_randomized is set and the figure's flip type allows that
        /// axis; otherwise both stay false. Each draw from the generator is logged through TASInfo,
        /// and adding or reordering draws changes every later value taken from the shared
        /// generator.
        /// </summary>
        public FigurePrototype( FigureEnum type, bool is_randomized, bool is_random_color = false )
        {
            FigureInfo info = FigureController.GetFigureInfo( type );

            this.type = type;

            // randomize data
            if ( is_randomized )
            {
                if ( info.GetFlipType == FigureFlipEnum.Horizontal || info.GetFlipType == FigureFlipEnum.Both )
                {
                    is_flip_horiz = ( CelestrisFigureGenerator.Random.NextDouble() < 0.5f ); // 0.0 - 0.9999
                    CelestrisFigureGenerator.TASInfo( $"RNG pull (piece flip H): NextDouble() < 0.5f = {is_flip_horiz}" );
                }

                if ( info.GetFlipType == FigureFlipEnum.Vertical || info.GetFlipType == FigureFlipEnum.Both )
                {
                    is_flip_vert = ( CelestrisFigureGenerator.Random.NextDouble() < 0.5f ); // 0.0 - 0.9999
                    CelestrisFigureGenerator.TASInfo( $"RNG pull (piece flip V): NextDouble() < 0.5f = {is_flip_vert}" );
                }
            }

            // Without is_random_color, the color defined for the figure type is used.
            color = is_random_color ? FigureController.GetRandomColor() : info.GetColor;
        }
    }
}
