/*
 * Turns a text pattern for a Tetris figure into a list of filled cell coordinates and stores it
 * together with the figure's type, rotation, flip and color settings. Each string is one row, and
 * any character other than '-' marks a filled cell. The properties expose these values unchanged.
 */
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Celestris
{
    internal class FigureInfo
    {
        private List<Point> list_coords;
        private FigureEnum type;
        private FigureColorEnum color;
        private FigureFlipEnum flip_type;
        private FigureRotateEnum rotate_type;
        private int width;
        private int height;

        public FigureInfo( FigureEnum type, FigureRotateEnum rotate_type, FigureColorEnum color, string[] mass_coords, FigureFlipEnum flip_type = FigureFlipEnum.None )
        {
            this.type = type;
            this.rotate_type = rotate_type;
            this.flip_type = flip_type;
            this.color = color;

            // width is the number of strings and height is the length of the first string. Every
            // string is indexed up to that length, so a shorter string or an empty array throws.
            this.width = mass_coords.Length;
            this.height = mass_coords[0].Length;
            this.list_coords = new List<Point>();

            for ( int cx = 0; cx < this.width; cx++ )
            {
                for ( int cy = 0; cy < this.height; cy++ )
                {
                    // A cell keeps its column index as X and its row index as Y. For example,
                    // {"##-", "-##"} gives width 2, height 3 and the cells (0,0), (1,0), (1,1),
                    // (2,1).
                    if ( mass_coords[cx][cy] != '-' ) 
                        this.list_coords.Add( new Point(cy, cx) );
                }
            }
        }

        /// <summary>
        /// Returns the stored list itself, so any change a caller makes to it changes this figure's
        /// shape.
        /// </summary>
        public List<Point> GetListCoords
        {
            get { return this.list_coords; }
        }
        public FigureEnum GetFigureType
        {
            get { return this.type; }
        }
        public FigureRotateEnum GetRotateType
        {
            get { return this.rotate_type; }
        }
        public FigureFlipEnum GetFlipType
        {
            get { return this.flip_type; }
        }
        public FigureColorEnum GetColor
        {
            get { return this.color; }
        }
        public int GetWidth
        {
            get { return this.width; }
        }
        public int GetHeight
        {
            get { return this.height; }
        }
    }
}
