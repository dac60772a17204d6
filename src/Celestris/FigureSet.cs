/*
 * A named pool of figure types from which a figure is drawn at random, with equal chance for each
 * entry. Listing a type twice doubles its chance of being drawn.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Celestris
{
    internal class FigureSet
    {
        private List<FigureEnum> list_figures;
        private string name;

        public FigureSet( string name, params FigureEnum[] mass_figures )
        {
            this.name = name;
            this.list_figures = new List<FigureEnum>();

            foreach (FigureEnum type in mass_figures)
                this.list_figures.Add( type );
        }

        public void AddFigure( FigureEnum type )
        {
            this.list_figures.Add( type );
        }

        public FigureEnum GetRandomFigureType()
        {
            // An empty pool falls back to FigureO and takes nothing from the generator.
            if ( this.list_figures.Count == 0 ) return FigureEnum.FigureO;

            // The upper bound is exclusive, so any index in the list can be drawn. With one entry
            // a value is still taken from the generator, but it is not logged.
            int setIndex = CelestrisFigureGenerator.Random.Next( 0, this.list_figures.Count );
            if (this.list_figures.Count > 1) CelestrisFigureGenerator.TASInfo( $"RNG pull (figure type): Next(0, {this.list_figures.Count}) = {setIndex}" );
            return this.list_figures[setIndex];
        }

        public string GetName
        {
            get { return this.name; }
        }
    }
}
