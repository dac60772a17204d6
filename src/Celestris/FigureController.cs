/*
 * Keeps a static catalogue of polyomino-style figure shapes and named pools of them, plus switch
 * tables that translate between short text codes, figure types, palette colors, display colors and
 * single-character tile IDs. Initialize fills two private lists: LoadInfo builds every shape
 * definition from small character grids, and LoadFigureSets groups figure types under string
 * names. GetFigureInfo and GetFigureSet search those lists with LINQ First, so Initialize has to
 * run before either is called, or the lookup fails on a null list. The color, tile and text-code
 * helpers are plain switches that need no setup. GetTileIDfromColorEnum and GetColorFromTile
 * mirror each other, so a listed color survives a round trip through its tile character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Monocle;

namespace Celeste.Mod.BelveRel.Celestris{
    /// <summary>
    /// Every member is static, so the two lists below are shared state for all callers rather than
    /// data held per instance.
    /// </summary>
    class FigureController{

        /// <summary>
        /// These are the seven colors GetRandomColor picks from. White, Gray and WhiteFull are left
        /// out, so a random color is never one of those three. GetRandomColor reads Length, so
        /// adding or removing entries here widens or narrows the pick range with no other change.
        /// </summary>
        static FigureColorEnum[] mass_random_tiles = new FigureColorEnum[7]{FigureColorEnum.Red, FigureColorEnum.Orange, FigureColorEnum.Yellow,FigureColorEnum.Green, FigureColorEnum.RoyalBlue, FigureColorEnum.DarkBlue, FigureColorEnum.DarkViolet};
        /// <summary>
        /// Holds every shape definition in insertion order. It is null until Initialize runs and is
        /// replaced by a new list on each later call. GetFigureInfo takes the first entry whose
        /// type matches, so the order here decides which definition is returned when a type is
        /// added more than once.
        /// </summary>
        private static List<FigureInfo> list_info;
        /// <summary>
        /// Holds the named figure pools built by LoadFigureSets. Like list_info, it is null before
        /// Initialize and is searched by exact name.
        /// </summary>
        private static List<FigureSet> list_sets;


        /// <summary>
        /// Must be called before GetFigureInfo or GetFigureSet. Each call rebuilds both lists from
        /// scratch, so calling it again gives the same contents rather than a second copy of every
        /// entry.
        /// </summary>
        public static void Initialize(){
            // LoadFigureSets stores only FigureEnum values and never reads list_info, so these two
            // loads do not depend on each other's order. A set can therefore name a type that has
            // no shape entry; that only shows up later, when GetFigureInfo is asked for it and
            // First throws.
            LoadInfo();
            LoadFigureSets();
        }

        /// <summary>
        /// Each entry passes a type, a rotation mode, a base color and a grid of strings made only
        /// of '@' and '-' characters, with '@' marking the cells that make up the shape. Most grids
        /// are seven strings of seven characters, with the shape placed near the middle. Entries
        /// that pass no FigureFlipEnum rely on the FigureInfo constructor's default for that
        /// argument.
        /// </summary>
        private static void LoadInfo(){
            // A fresh list on each call is what stops a repeated Initialize from stacking
            // duplicate entries.
            list_info = new List<FigureInfo>();
            // A square of four cells in rows 2 and 3, columns 2 and 3, counting from zero. It is
            // paired with NoRotate, as PentaminoX is further down; both shapes look the same after
            // a quarter turn.
            list_info.Add(new FigureInfo(FigureEnum.FigureO, FigureRotateEnum.NoRotate, FigureColorEnum.Red, new string[]{"-------","-------","--@@---","--@@---","-------","-------","-------"}));
            // The T, L and J entries each cover rows 2 to 4 with three cells in column 3 and one
            // extra cell in column 2, and all use Normal rotation.
            list_info.Add(new FigureInfo(FigureEnum.FigureT, FigureRotateEnum.Normal, FigureColorEnum.Green, new string[]{"-------","-------","---@---","--@@---","---@---","-------","-------"}));
            list_info.Add(new FigureInfo(FigureEnum.FigureL, FigureRotateEnum.Normal, FigureColorEnum.Orange, new string[]{"-------","-------","--@@---","---@---","---@---","-------","-------"}));
            list_info.Add(new FigureInfo(FigureEnum.FigureJ, FigureRotateEnum.Normal, FigureColorEnum.DarkBlue, new string[]{"-------","-------","---@---","---@---","--@@---","-------","-------"}));
            list_info.Add(new FigureInfo(FigureEnum.FigureZ, FigureRotateEnum.TwoDirs, FigureColorEnum.Yellow, new string[]{"-------","-------","---@---","--@@---","--@----","-------","-------"}));
            list_info.Add(new FigureInfo(FigureEnum.FigureS, FigureRotateEnum.TwoDirs, FigureColorEnum.RoyalBlue, new string[]{"-------","-------","--@----","--@@---","---@---","-------","-------"}));
            // Four cells in column 3, rows 1 to 4. It starts one row higher than the three-row
            // shapes above it.
            list_info.Add(new FigureInfo(FigureEnum.FigureI, FigureRotateEnum.TwoDirs, FigureColorEnum.DarkViolet, new string[]{"-------","---@---","---@---","---@---","---@---","-------","-------"}));
            //lines(date: 08-11-24)
            list_info.Add(new FigureInfo(FigureEnum.Line3, FigureRotateEnum.TwoDirs, FigureColorEnum.Red, new string[]{"-------","-------","---@---","---@---","---@---","-------","-------"}));
            // Line2 fills rows 3 and 4 of column 3, and Line1 below is the single centre cell at
            // row 3, column 3. With Line3 and FigureI they give straight pieces of lengths 1 to 4.
            list_info.Add(new FigureInfo(FigureEnum.Line2, FigureRotateEnum.TwoDirs, FigureColorEnum.Green, new string[]{"-------","-------","-------","---@---","---@---","-------","-------"}));
            list_info.Add(new FigureInfo(FigureEnum.Line1, FigureRotateEnum.TwoDirs, FigureColorEnum.RoyalBlue, new string[]{"-------","-------","-------","---@---","-------","-------","-------"}));

            //pentamino(date: 06-11-2024)
            list_info.Add(new FigureInfo(FigureEnum.PentaminoF, FigureRotateEnum.Normal, FigureColorEnum.Orange, new string[]{"-------","-------","---@@--","--@@---","---@---","-------","-------"},FigureFlipEnum.Horizontal));

            // Five cells in column 3, rows 1 to 5, reaching one row lower than FigureI. It passes
            // no flip value.
            list_info.Add(new FigureInfo(FigureEnum.PentaminoI, FigureRotateEnum.Normal, FigureColorEnum.Red, new string[]{"-------","---@---","---@---","---@---","---@---","---@---","-------"}));

            // From here the pentamino entries choose a flip value per shape: Horizontal, Vertical
            // or Both.
            list_info.Add(new FigureInfo(FigureEnum.PentaminoL, FigureRotateEnum.Normal, FigureColorEnum.Yellow, new string[]{"-------","---@---","---@---","---@---","---@@--","-------","-------"},FigureFlipEnum.Both));
            
            list_info.Add(new FigureInfo(FigureEnum.PentaminoN, FigureRotateEnum.Normal, FigureColorEnum.Green, new string[]{"-------","---@---","---@---","--@@---","--@----","-------","-------"},FigureFlipEnum.Both));

            // The P shape has a 2x2 block in rows 2 and 3, columns 3 and 4, with one cell hanging
            // below at column 3, five cells in all.
            list_info.Add(new FigureInfo(FigureEnum.PentaminoP, FigureRotateEnum.Normal, FigureColorEnum.Green, new string[]{"-------","-------","---@@--","---@@--","---@---","-------","-------"},FigureFlipEnum.Both));

            // A bar of three across row 2 with a two-cell stem below. T and U are mirror images of
            // themselves left to right in these grids, and they are the only pentamino entries
            // given Vertical.
            list_info.Add(new FigureInfo(FigureEnum.PentaminoT, FigureRotateEnum.Normal, FigureColorEnum.Green, new string[]{"-------","-------","--@@@--","---@---","---@---","-------","-------"},FigureFlipEnum.Vertical));

            // Uses only rows 2 and 3, with a gap at column 3 in the top row: two cells above and
            // three below.
            list_info.Add(new FigureInfo(FigureEnum.PentaminoU, FigureRotateEnum.Normal, FigureColorEnum.RoyalBlue, new string[]{"-------","-------","--@-@--","--@@@--","-------","-------","-------"},FigureFlipEnum.Vertical));

            // A corner with an arm of three cells going down column 2 and an arm of three going
            // across row 4; the corner cell is shared, so there are five cells in all.
            list_info.Add(new FigureInfo(FigureEnum.PentaminoV, FigureRotateEnum.Normal, FigureColorEnum.RoyalBlue, new string[]{"-------","-------","--@----","--@----","--@@@--","-------","-------"},FigureFlipEnum.Both));

            list_info.Add(new FigureInfo(FigureEnum.PentaminoW, FigureRotateEnum.Normal, FigureColorEnum.DarkBlue, new string[]{"-------","-------","--@----","--@@---","---@@--","-------","-------"},FigureFlipEnum.Both));

            // A plus of five cells centred on row 3, column 3. It is paired with NoRotate like
            // FigureO.
            list_info.Add(new FigureInfo(FigureEnum.PentaminoX, FigureRotateEnum.NoRotate, FigureColorEnum.DarkBlue, new string[]{"-------","-------","---@---","--@@@--","---@---","-------","-------"}));

            list_info.Add(new FigureInfo(FigureEnum.PentaminoY, FigureRotateEnum.Normal, FigureColorEnum.DarkViolet, new string[]{"-------","-------","---@---","--@@---","---@---","---@---","-------"},FigureFlipEnum.Horizontal));

            // Passes Horizontal like F and Y; the cell at row 2, column 2 and the cell at row 4,
            // column 4 sit at opposite ends of the centre column.
            list_info.Add(new FigureInfo(FigureEnum.PentaminoZ, FigureRotateEnum.Normal, FigureColorEnum.DarkViolet, new string[]{"-------","-------","--@@---","---@---","---@@--","-------","-------"},FigureFlipEnum.Horizontal));
            
            //broken original files
            list_info.Add(new FigureInfo(FigureEnum.BrokenO, FigureRotateEnum.TwoDirs, FigureColorEnum.Red, new string[]{"-------","-------","--@@---","-------","--@@---","-------","-------"}));//special rule

            // Three cells of a T plus a cell at row 2, column 4, which touches the rest only at a
            // corner.
            list_info.Add(new FigureInfo(FigureEnum.BrokenT, FigureRotateEnum.Normal, FigureColorEnum.Green, new string[]{"-------","-------","----@--","--@@---","---@---","-------","-------"}));

            // The cell at row 1, column 2 meets the column of three below it only diagonally.
            list_info.Add(new FigureInfo(FigureEnum.BrokenL, FigureRotateEnum.Normal, FigureColorEnum.Orange, new string[]{"-------","--@----","---@---","---@---","---@---","-------","-------"}));
            
            // The two cells in column 4 join the rest only diagonally through the cell at row 4,
            // column 3.
            list_info.Add(new FigureInfo(FigureEnum.BrokenJ, FigureRotateEnum.Normal, FigureColorEnum.DarkBlue, new string[]{"-------","-------","----@--","----@--","--@@---","-------","-------"}));

            // Four cells in two vertical pairs, columns 2 and 4, offset by one row, with no cell
            // in column 3.
            list_info.Add(new FigureInfo(FigureEnum.BrokenZ, FigureRotateEnum.TwoDirs, FigureColorEnum.Yellow, new string[]{"-------","-------","----@--","--@-@--","--@----","-------","-------"}));

            // Row 4 is blank, so the cell at row 5 is cut off from the rest. This entry uses
            // Normal rotation, while FigureS uses TwoDirs.
            list_info.Add(new FigureInfo(FigureEnum.BrokenS, FigureRotateEnum.Normal, FigureColorEnum.RoyalBlue, new string[]{"-------","-------","--@----","--@@---","-------","---@---","-------"}));
            
            // Two vertical pairs, in column 2 and column 3, that meet only at a corner.
            list_info.Add(new FigureInfo(FigureEnum.BrokenI, FigureRotateEnum.TwoDirs, FigureColorEnum.DarkViolet, new string[]{"-------","--@----","--@----","---@---","---@---","-------","-------"}));

            //youtube figures
            list_info.Add(new FigureInfo(FigureEnum.FigureJNoRotate, FigureRotateEnum.Normal, FigureColorEnum.DarkBlue, new string[]{"-------","-------","--@@---","--@----","--@----","-------","-------"}));

            // A three-cell corner at rows 2 and 3, columns 2 and 3, paired with NoRotate.
            list_info.Add(new FigureInfo(FigureEnum.TriangleNoRotate, FigureRotateEnum.NoRotate, FigureColorEnum.Green, new string[]{"-------","-------","--@@---","--@----","-------","-------","-------"}));

            // A three-cell corner with its open side toward the top left. GetFigureFromString
            // resolves both "L3" and "L3G" to this type.
            list_info.Add(new FigureInfo(FigureEnum.TriangleGreen, FigureRotateEnum.Normal, FigureColorEnum.Green, new string[]{"-------","-------","---@---","---@@--","-------","-------","-------"}));

            list_info.Add(new FigureInfo(FigureEnum.TriangleGreen, FigureRotateEnum.Normal, FigureColorEnum.Green, new string[]{"-------","-------","---@@--","---@---","-------","-------","-------"}));

            // TriangleYellow and TriangleBlue below share the same grid and differ only in color.
            list_info.Add(new FigureInfo(FigureEnum.TriangleYellow, FigureRotateEnum.Normal, FigureColorEnum.Yellow, new string[]{"-------","-------","---@@--","---@---","-------","-------","-------"}));

            list_info.Add(new FigureInfo(FigureEnum.TriangleBlue, FigureRotateEnum.Normal, FigureColorEnum.RoyalBlue, new string[]{"-------","-------","---@@--","---@---","-------","-------","-------"}));

            // Same cells as FigureL but shifted one column to the right, so the hook sits in
            // column 4.
            list_info.Add(new FigureInfo(FigureEnum.ReversedJ, FigureRotateEnum.Normal, FigureColorEnum.DarkBlue, new string[]{"-------","-------","---@@--","---@---","---@---","-------","-------"}));

            // A column of three with the foot at row 4, column 4, the mirror of ReversedJ.
            list_info.Add(new FigureInfo(FigureEnum.ReversedL, FigureRotateEnum.Normal, FigureColorEnum.Orange, new string[]{"-------","-------","---@---","---@---","---@@--","-------","-------"}));
            
            // Four cells laid across row 2, columns 1 to 4, rather than down a column like
            // FigureI; this puts it to the left of the centre column.
            list_info.Add(new FigureInfo(FigureEnum.ReversedI, FigureRotateEnum.TwoDirs, FigureColorEnum.DarkViolet, new string[]{"-------","-------","-@@@@--","-------","-------","-------","-------"}));

            // The five cells sit in rows 4 to 6, at the bottom of the grid rather than near the
            // centre.
            list_info.Add(new FigureInfo(FigureEnum.ReversedPentaminoEducation, FigureRotateEnum.Normal, FigureColorEnum.Green, new string[]{"-------","-------","-------","-------","--@----","--@@---","--@@---"},FigureFlipEnum.Both));

            // The grid has no '@' at all. It is reached through the "Empty" set and the "Empty"
            // text code.
            list_info.Add(new FigureInfo(FigureEnum.Empty, FigureRotateEnum.TwoDirs, FigureColorEnum.White, new string[]{"-------","-------","-------","-------","-------","-------","-------"}));


            //Arc figures
            list_info.Add(new FigureInfo(FigureEnum.ArcFigure11, FigureRotateEnum.TwoDirs, FigureColorEnum.DarkViolet, new string[]{"-------","-------","-------","--@@@@-","-------","-------","-------"}));

            // Same grid, color and rotation as ReversedJ; only the type value differs.
            list_info.Add(new FigureInfo(FigureEnum.ArcFigure12, FigureRotateEnum.Normal, FigureColorEnum.DarkBlue, new string[]{"-------","-------","---@@--","---@---","---@---","-------","-------"}));

            // A four-cell T in rows 2 and 3 with the single cell on top.
            list_info.Add(new FigureInfo(FigureEnum.ArcFigure14, FigureRotateEnum.Normal, FigureColorEnum.Green, new string[]{"-------","-------","---@---","--@@@--","-------","-------","-------"}));

            // ArcFigure15 and ArcFigure16 below are the S and Z tetromino shapes laid flat across
            // two rows, both with TwoDirs.
            list_info.Add(new FigureInfo(FigureEnum.ArcFigure15, FigureRotateEnum.TwoDirs, FigureColorEnum.RoyalBlue, new string[]{"-------","-------","---@@--","--@@---","-------","-------","-------"}));

            list_info.Add(new FigureInfo(FigureEnum.ArcFigure16, FigureRotateEnum.TwoDirs, FigureColorEnum.Yellow, new string[]{"-------","-------","--@@---","---@@--","-------","-------","-------"}));

            // An L lying on its side: three cells across row 2 and one below at column 2.
            list_info.Add(new FigureInfo(FigureEnum.ArcFigure18, FigureRotateEnum.Normal, FigureColorEnum.Orange, new string[]{"-------","-------","--@@@--","--@----","-------","-------","-------"}));

            // Same grid and color as FigureL; only the rotation mode, TwoDirs instead of Normal,
            // and the type differ.
            list_info.Add(new FigureInfo(FigureEnum.ArcFigure10, FigureRotateEnum.TwoDirs, FigureColorEnum.Orange, new string[]{"-------","-------","--@@---","---@---","---@---","-------","-------"}));

            // A 17-cell block that reaches row 0. With ArcFigure23 it is one of the two 7x7 grids
            // that use the top row.
            list_info.Add(new FigureInfo(FigureEnum.ArcFigure21, FigureRotateEnum.NoRotate, FigureColorEnum.RoyalBlue, new string[]{"---@@@-","--@@@--","--@@---","-@@@---","-@@@---","-@@@---","-------"}));

            // A rounded block of 23 cells filling rows 1 to 5, colored White.
            list_info.Add(new FigureInfo(FigureEnum.ArcFigure22, FigureRotateEnum.NoRotate, FigureColorEnum.White, new string[]{"-------","--@@@--","-@@@@@-","-@@@@@-","-@@@@@-","-@@@@@-","-------"}));

            // The left-to-right mirror image of ArcFigure21, with the same 17 cells and NoRotate,
            // colored Green instead of RoyalBlue.
            list_info.Add(new FigureInfo(FigureEnum.ArcFigure23, FigureRotateEnum.NoRotate, FigureColorEnum.Green, new string[]{"-@@@---","--@@@--","---@@--","---@@@-","---@@@-","---@@@-","-------"}));

            //arclight original (date: 10-11-24)
            list_info.Add(new FigureInfo(FigureEnum.ArcFortified, FigureRotateEnum.NoRotate, FigureColorEnum.Gray, new string[]{"-------","-------","-------","---@---","-------","-------","-------"}));  

            // The same single centre cell as ArcFortified, which is the only entry colored Gray;
            // the two differ only in color, Yellow versus Gray.
            list_info.Add(new FigureInfo(FigureEnum.ArcIndestructible, FigureRotateEnum.NoRotate, FigureColorEnum.Yellow, new string[]{"-------","-------","-------","---@---","-------","-------","-------"}));    

            // Ten strings of thirteen characters, the one grid here that is not 7x7. Code that
            // reads these grids cannot rely on a fixed size. WhiteFull maps to its own tile 'M'
            // but to plain White in both display-color switches.
            list_info.Add(new FigureInfo(FigureEnum.ArcSpaceInvader, FigureRotateEnum.NoRotate, FigureColorEnum.WhiteFull, new string[]{"-------------", "---@-----@---", "----@---@----", "---@@@@@@@---", "--@@-@@@-@@--", "-@@@@@@@@@@@-", "-@-@@@@@@@-@-", "-@-@-----@-@-", "----@@-@@----", "-------------"}));


            //Celestris numbers

            list_info.Add(new FigureInfo(FigureEnum.Number0, FigureRotateEnum.Normal, FigureColorEnum.White, new string[]{"-------","--@@@--","--@-@--","--@-@--","--@-@--","--@@@--","-------"}));

            // The digits are drawn in a box three cells wide and five tall, in rows 1 to 5 and
            // columns 2 to 4. Number1 keeps its stem in column 4, with one extra cell at row 2,
            // column 3.
            list_info.Add(new FigureInfo(FigureEnum.Number1, FigureRotateEnum.Normal, FigureColorEnum.DarkViolet, new string[]{"-------","----@--","---@@--","----@--","----@--","----@--","-------"}));

            list_info.Add(new FigureInfo(FigureEnum.Number2, FigureRotateEnum.Normal, FigureColorEnum.Yellow, new string[]{"-------","--@@@--","----@--","--@@@--","--@----","--@@@--","-------"}));

            list_info.Add(new FigureInfo(FigureEnum.Number3, FigureRotateEnum.Normal, FigureColorEnum.Green, new string[]{"-------","--@@@--","----@--","--@@@--","----@--","--@@@--","-------"}));

            list_info.Add(new FigureInfo(FigureEnum.Number4, FigureRotateEnum.Normal, FigureColorEnum.Red, new string[]{"-------","--@-@--","--@-@--","--@@@--","----@--","----@--","-------"}));

            list_info.Add(new FigureInfo(FigureEnum.Number5, FigureRotateEnum.Normal, FigureColorEnum.Orange, new string[]{"-------","--@@@--","--@----","--@@@--","----@--","--@@@--","-------"}));

            list_info.Add(new FigureInfo(FigureEnum.Number6, FigureRotateEnum.Normal, FigureColorEnum.RoyalBlue, new string[]{"-------","--@@@--","--@----","--@@@--","--@-@--","--@@@--","-------"}));

            list_info.Add(new FigureInfo(FigureEnum.Number7, FigureRotateEnum.Normal, FigureColorEnum.Yellow, new string[]{"-------","--@@@--","----@--","----@--","----@--","----@--","-------"}));

            // Number8 is Number0 with the middle of row 3 filled. Both are White, as is
            // ArcFigure22.
            list_info.Add(new FigureInfo(FigureEnum.Number8, FigureRotateEnum.Normal, FigureColorEnum.White, new string[]{"-------","--@@@--","--@-@--","--@@@--","--@-@--","--@@@--","-------"}));

            list_info.Add(new FigureInfo(FigureEnum.Number9, FigureRotateEnum.Normal, FigureColorEnum.RoyalBlue, new string[]{"-------","--@@@--","--@-@--","--@@@--","----@--","--@@@--","-------"}));

            //Sixtamino
            //sixtamino 1 (penta i)
            list_info.Add(new FigureInfo(FigureEnum.Sixtamino01, FigureRotateEnum.TwoDirs, FigureColorEnum.DarkViolet, new string[]{"-------","---@---","---@---","---@---","---@---","---@---","---@---"}));

            // Six cells: a column down column 3 from row 1 to row 5, plus one extra cell at row 1,
            // column 4.
            list_info.Add(new FigureInfo(FigureEnum.Sixtamino02, FigureRotateEnum.Normal, FigureColorEnum.DarkViolet, new string[]{"-------","---@@--","---@---","---@---","---@---","---@---","-------"},FigureFlipEnum.Both));
            
            list_info.Add(new FigureInfo(FigureEnum.Sixtamino03, FigureRotateEnum.Normal, FigureColorEnum.Green, new string[]{"-------","---@---","---@@--","---@---","---@---","---@---","-------"},FigureFlipEnum.Horizontal));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino04, FigureRotateEnum.Normal, FigureColorEnum.Green, new string[]{"-------","---@---","---@---","---@@--","---@---","---@---","-------"},FigureFlipEnum.Horizontal));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino05, FigureRotateEnum.Normal, FigureColorEnum.DarkBlue, new string[]{"-------","----@--","---@@--","---@---","---@---","---@---","-------"},FigureFlipEnum.Both));

            // Six cells: a 2x2 block in rows 2 and 3 above a two-cell stem in column 3.
            list_info.Add(new FigureInfo(FigureEnum.Sixtamino06, FigureRotateEnum.Normal, FigureColorEnum.Red, new string[]{"-------","-------","---@@--","---@@--","---@---","---@---","-------"},FigureFlipEnum.Both));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino07, FigureRotateEnum.Normal, FigureColorEnum.RoyalBlue, new string[]{"-------","-------","---@@--","---@---","---@@--","---@---","-------"},FigureFlipEnum.Horizontal));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino08, FigureRotateEnum.Normal, FigureColorEnum.RoyalBlue, new string[]{"-------","---@@--","---@---","---@---","---@@--","-------","-------"},FigureFlipEnum.Horizontal));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino09, FigureRotateEnum.Normal, FigureColorEnum.Red, new string[]{"-------","---@---","---@@--","---@@--","---@---","-------","-------"},FigureFlipEnum.Horizontal));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino10, FigureRotateEnum.Normal, FigureColorEnum.DarkBlue, new string[]{"-------","-------","--@@@--","--@----","--@----","--@----","-------"},FigureFlipEnum.Both));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino11, FigureRotateEnum.Normal, FigureColorEnum.DarkBlue, new string[]{"-------","-------","---@---","---@@@-","---@---","---@---","-------"},FigureFlipEnum.Horizontal));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino12, FigureRotateEnum.Normal, FigureColorEnum.Green, new string[]{"-------","-------","--@@@--","---@---","---@---","---@---","-------"},FigureFlipEnum.Vertical));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino13, FigureRotateEnum.Normal, FigureColorEnum.Yellow, new string[]{"-------","-------","---@@--","--@@---","---@---","---@---","-------"},FigureFlipEnum.Horizontal));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino14, FigureRotateEnum.Normal, FigureColorEnum.RoyalBlue, new string[]{"-------","-------","---@@--","---@---","--@@---","---@---","-------"},FigureFlipEnum.Horizontal));

            // One of the sixtamino entries given TwoDirs; it pairs that rotation mode with a
            // Horizontal flip.
            list_info.Add(new FigureInfo(FigureEnum.Sixtamino15, FigureRotateEnum.TwoDirs, FigureColorEnum.DarkViolet, new string[]{"-------","---@@--","---@---","---@---","--@@---","-------","-------"},FigureFlipEnum.Horizontal));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino16, FigureRotateEnum.TwoDirs, FigureColorEnum.Yellow, new string[]{"-------","-------","---@---","---@@--","--@@---","---@---","-------"},FigureFlipEnum.Horizontal));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino17, FigureRotateEnum.Normal, FigureColorEnum.Green, new string[]{"-------","-------","---@---","--@@@--","---@---","---@---","-------"}));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino18, FigureRotateEnum.Normal, FigureColorEnum.DarkBlue, new string[]{"-------","-------","---@---","--@@@--","--@----","--@----","-------"},FigureFlipEnum.Horizontal));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino19, FigureRotateEnum.Normal, FigureColorEnum.Orange, new string[]{"-------","---@---","--@@---","--@----","--@@---","-------","-------"},FigureFlipEnum.Both));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino20, FigureRotateEnum.TwoDirs, FigureColorEnum.Orange, new string[]{"-------","----@--","----@--","---@@--","---@---","---@---","-------"},FigureFlipEnum.Horizontal));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino21, FigureRotateEnum.TwoDirs, FigureColorEnum.Green, new string[]{"-------","----@--","---@@--","---@@--","---@---","-------","-------"},FigureFlipEnum.Horizontal));

            // A 2x3 block of six cells in rows 2 to 4, like FigureO extended by one row.
            list_info.Add(new FigureInfo(FigureEnum.Sixtamino22, FigureRotateEnum.TwoDirs, FigureColorEnum.Red, new string[]{"-------","-------","---@@--","---@@--","---@@--","-------","-------"}));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino23, FigureRotateEnum.Normal, FigureColorEnum.Green, new string[]{"-------","-------","----@--","--@@@--","---@---","---@---","-------"},FigureFlipEnum.Horizontal));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino24, FigureRotateEnum.Normal, FigureColorEnum.Green, new string[]{"-------","-------","--@@@--","---@@--","---@---","-------","-------"},FigureFlipEnum.Both));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino25, FigureRotateEnum.Normal, FigureColorEnum.DarkViolet, new string[]{"-------","----@--","---@@--","--@@---","---@---","-------","-------"},FigureFlipEnum.Horizontal));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino26, FigureRotateEnum.Normal, FigureColorEnum.DarkBlue, new string[]{"-------","----@--","--@@@--","--@----","--@----","-------","-------"},FigureFlipEnum.Horizontal));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino27, FigureRotateEnum.Normal, FigureColorEnum.Yellow, new string[]{"-------","---@@--","--@@---","--@----","--@----","-------","-------"},FigureFlipEnum.Horizontal));

            // Six cells around a gap at row 3, column 3: three on top, two on the sides of the
            // gap, one below on the left.
            list_info.Add(new FigureInfo(FigureEnum.Sixtamino28, FigureRotateEnum.Normal, FigureColorEnum.Yellow, new string[]{"-------","-------","--@@@--","--@-@--","--@----","-------","-------"},FigureFlipEnum.Both));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino29, FigureRotateEnum.Normal, FigureColorEnum.Green, new string[]{"-------","-------","--@-@--","--@@@--","--@----","-------","-------"},FigureFlipEnum.Both));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino30, FigureRotateEnum.Normal, FigureColorEnum.Orange, new string[]{"-------","-------","--@-@--","--@@@--","---@---","-------","-------"},FigureFlipEnum.Vertical));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino31, FigureRotateEnum.Normal, FigureColorEnum.RoyalBlue, new string[]{"-------","---@@--","---@---","--@@---","--@----","-------","-------"},FigureFlipEnum.Horizontal));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino32, FigureRotateEnum.Normal, FigureColorEnum.Yellow, new string[]{"-------","-------","--@----","--@@---","--@@@--","-------","-------"},FigureFlipEnum.Both));

            // Passes Normal rotation and an explicit FigureFlipEnum.None. Its grid is the
            // left-to-right mirror of Sixtamino32's.
            list_info.Add(new FigureInfo(FigureEnum.Sixtamino32_NoRotate, FigureRotateEnum.Normal, FigureColorEnum.Yellow, new string[]{"-------","-------","----@--","---@@--","--@@@--","-------","-------"},FigureFlipEnum.None));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino33, FigureRotateEnum.Normal, FigureColorEnum.DarkViolet, new string[]{"-------","-------","---@---","--@@@--","--@@---","-------","-------"},FigureFlipEnum.Both));

            list_info.Add(new FigureInfo(FigureEnum.Sixtamino34, FigureRotateEnum.Normal, FigureColorEnum.DarkBlue, new string[]{"-------","-------","----@--","--@@@--","--@@---","-------","-------"},FigureFlipEnum.Horizontal));

            // Six cells forming a diagonal staircase from row 1, column 4 down to row 4, column 2.
            list_info.Add(new FigureInfo(FigureEnum.Sixtamino35, FigureRotateEnum.TwoDirs, FigureColorEnum.DarkBlue, new string[]{"-------","----@--","---@@--","--@@---","--@----","-------","-------"},FigureFlipEnum.Horizontal));

        }

        /// <summary>
        /// Each set pairs a name, used for lookup, with an ordered array of FigureEnum values. The
        /// combined sets repeat the members of the smaller sets instead of referring to them, so
        /// changing a base set does not change the sets that contain it.
        /// </summary>
        private static void LoadFigureSets(){
            // A new list on each call, for the same reason as in LoadInfo.
            list_sets = new List<FigureSet>();
            // The seven base tetromino types.
            list_sets.Add(new FigureSet("Normal", new FigureEnum[]{FigureEnum.FigureO,FigureEnum.FigureT,FigureEnum.FigureL,FigureEnum.FigureJ,FigureEnum.FigureZ,FigureEnum.FigureS,FigureEnum.FigureI}));
            list_sets.Add(new FigureSet("Pentamino", new FigureEnum[]{FigureEnum.PentaminoF, FigureEnum.PentaminoI, FigureEnum.PentaminoL , FigureEnum.PentaminoN, FigureEnum.PentaminoP, FigureEnum.PentaminoT, FigureEnum.PentaminoU, FigureEnum.PentaminoV, FigureEnum.PentaminoW, FigureEnum.PentaminoX, FigureEnum.PentaminoY, FigureEnum.PentaminoZ}));
            // 19 types: the seven of "Normal" followed by the twelve of "Pentamino".
            list_sets.Add(new FigureSet("Normal+Pentamino", new FigureEnum[]{FigureEnum.FigureO,FigureEnum.FigureT,FigureEnum.FigureL,FigureEnum.FigureJ,FigureEnum.FigureZ,FigureEnum.FigureS,FigureEnum.FigureI,FigureEnum.PentaminoF, FigureEnum.PentaminoI, FigureEnum.PentaminoL , FigureEnum.PentaminoN, FigureEnum.PentaminoP, FigureEnum.PentaminoT, FigureEnum.PentaminoU, FigureEnum.PentaminoV, FigureEnum.PentaminoW, FigureEnum.PentaminoX, FigureEnum.PentaminoY, FigureEnum.PentaminoZ}));
            list_sets.Add(new FigureSet("BrokenAF", new FigureEnum[]{FigureEnum.BrokenO, FigureEnum.BrokenT, FigureEnum.BrokenL , FigureEnum.BrokenJ, FigureEnum.BrokenZ, FigureEnum.BrokenS, FigureEnum.BrokenI}));
            // 14 types: the seven broken shapes first, then the seven normal ones.
            list_sets.Add(new FigureSet("Normal+BrokenAF", new FigureEnum[]{FigureEnum.BrokenO, FigureEnum.BrokenT, FigureEnum.BrokenL , FigureEnum.BrokenJ, FigureEnum.BrokenZ, FigureEnum.BrokenS, FigureEnum.BrokenI, FigureEnum.FigureO,FigureEnum.FigureT,FigureEnum.FigureL,FigureEnum.FigureJ,FigureEnum.FigureZ,FigureEnum.FigureS,FigureEnum.FigureI}));
            // Straight pieces of lengths 4, 3, 2 and 1 in that order: FigureI, Line3, Line2,
            // Line1.
            list_sets.Add(new FigureSet("LinesOnly", new FigureEnum[]{FigureEnum.FigureI, FigureEnum.Line3, FigureEnum.Line2 , FigureEnum.Line1}));
            // Straight pieces of lengths 5, 4 and 3.
            list_sets.Add(new FigureSet("LinesOnly 3-5", new FigureEnum[]{FigureEnum.PentaminoI, FigureEnum.FigureI, FigureEnum.Line3}));
            list_sets.Add(new FigureSet("Numbers", new FigureEnum[]{FigureEnum.Number0, FigureEnum.Number1, FigureEnum.Number2 , FigureEnum.Number3, FigureEnum.Number4, FigureEnum.Number5, FigureEnum.Number6, FigureEnum.Number7, FigureEnum.Number8, FigureEnum.Number9}));
            // A set with one member, so every pick from it is FigureO.
            list_sets.Add(new FigureSet("SquaresOnly", new FigureEnum[]{FigureEnum.FigureO}));
            list_sets.Add(new FigureSet("Empty", new FigureEnum[]{FigureEnum.Empty}));//testing only
            // 16 of the 35 sixtamino types.
            list_sets.Add(new FigureSet("Sixtamino", new FigureEnum[]{FigureEnum.Sixtamino01,FigureEnum.Sixtamino02,FigureEnum.Sixtamino06,FigureEnum.Sixtamino08,FigureEnum.Sixtamino09,FigureEnum.Sixtamino10,FigureEnum.Sixtamino15,FigureEnum.Sixtamino16,FigureEnum.Sixtamino20,FigureEnum.Sixtamino21,FigureEnum.Sixtamino22,FigureEnum.Sixtamino24,FigureEnum.Sixtamino30,FigureEnum.Sixtamino32,FigureEnum.Sixtamino33,FigureEnum.Sixtamino35}));
            // All 35 sixtamino types, each once: the 16 from "Sixtamino" first, then the other 19.
            list_sets.Add(new FigureSet("SixtaminoFull", new FigureEnum[]{FigureEnum.Sixtamino06,FigureEnum.Sixtamino07,FigureEnum.Sixtamino08,FigureEnum.Sixtamino09,FigureEnum.Sixtamino15,FigureEnum.Sixtamino16,FigureEnum.Sixtamino17,FigureEnum.Sixtamino20,FigureEnum.Sixtamino21,FigureEnum.Sixtamino22,FigureEnum.Sixtamino24,FigureEnum.Sixtamino28,FigureEnum.Sixtamino30,FigureEnum.Sixtamino32,FigureEnum.Sixtamino33,FigureEnum.Sixtamino35,FigureEnum.Sixtamino01,FigureEnum.Sixtamino02,FigureEnum.Sixtamino03,FigureEnum.Sixtamino04,FigureEnum.Sixtamino05,FigureEnum.Sixtamino10,FigureEnum.Sixtamino11,FigureEnum.Sixtamino12,FigureEnum.Sixtamino13,FigureEnum.Sixtamino14,FigureEnum.Sixtamino18,FigureEnum.Sixtamino19,FigureEnum.Sixtamino23,FigureEnum.Sixtamino25,FigureEnum.Sixtamino26,FigureEnum.Sixtamino27,FigureEnum.Sixtamino29,FigureEnum.Sixtamino31,FigureEnum.Sixtamino34}));
            // 35 entries: the 16 of "Sixtamino" followed by the 19 of "Normal+Pentamino".
            list_sets.Add(new FigureSet("Sixtamino+", new FigureEnum[]{FigureEnum.Sixtamino01,FigureEnum.Sixtamino02,FigureEnum.Sixtamino06,FigureEnum.Sixtamino08,FigureEnum.Sixtamino09,FigureEnum.Sixtamino10,FigureEnum.Sixtamino15,FigureEnum.Sixtamino16,FigureEnum.Sixtamino20,FigureEnum.Sixtamino21,FigureEnum.Sixtamino22,FigureEnum.Sixtamino24,FigureEnum.Sixtamino30,FigureEnum.Sixtamino32,FigureEnum.Sixtamino33,FigureEnum.Sixtamino35,
                                                                        FigureEnum.FigureO,FigureEnum.FigureT,FigureEnum.FigureL,FigureEnum.FigureJ,FigureEnum.FigureZ,FigureEnum.FigureS,FigureEnum.FigureI,FigureEnum.PentaminoF, FigureEnum.PentaminoI, FigureEnum.PentaminoL , FigureEnum.PentaminoN, FigureEnum.PentaminoP, FigureEnum.PentaminoT, FigureEnum.PentaminoU, FigureEnum.PentaminoV, FigureEnum.PentaminoW, FigureEnum.PentaminoX, FigureEnum.PentaminoY, FigureEnum.PentaminoZ}));
            // Holds only the mirrored Sixtamino32 variant.
            list_sets.Add(new FigureSet("SixtaminoEducation", new FigureEnum[]{FigureEnum.Sixtamino32_NoRotate}));
        }

        /// <summary>
        /// Matches GetName by exact, case-sensitive string equality, so "Normal" is found but
        /// "normal" is not. An unknown name makes First throw InvalidOperationException, and
        /// calling this before Initialize throws because list_sets is still null.
        /// </summary>
        public static FigureSet GetFigureSet(string name){
            return list_sets.First(t => t.GetName == name);
        }

        /// <summary>
        /// A linear scan of list_info that returns the earliest entry with the requested type; if a
        /// type is listed twice, the later entry is never returned here. A type with no entry, or a
        /// call before Initialize, makes First throw instead of returning a default.
        /// </summary>
        public static FigureInfo GetFigureInfo(FigureEnum type){
            return list_info.First(t => t.GetFigureType == type);
        }

        /// <summary>
        /// Matching is case-sensitive, and any string with no case, including null, falls to the
        /// default, so "pf" becomes FigureO while "PF" becomes PentaminoF. The Line, Broken and Arc
        /// types have no text code here and can only be reached by their enum value.
        /// </summary>
        public static FigureEnum GetFigureFromString(string figure){
            switch (figure)
            {
                case "O": return FigureEnum.FigureO;
                case "I": return FigureEnum.FigureI;
                case "J": return FigureEnum.FigureJ;
                case "L": return FigureEnum.FigureL;
                case "S": return FigureEnum.FigureS;
                case "T": return FigureEnum.FigureT;
                case "Z": return FigureEnum.FigureZ;
                case "Jn": return FigureEnum.FigureJNoRotate;//youtube figures
                case "L3n": return FigureEnum.TriangleNoRotate;
                // "L3" and "L3G" are two codes for the same type.
                case "L3": return FigureEnum.TriangleGreen;
                case "L3G": return FigureEnum.TriangleGreen;
                case "L3Y": return FigureEnum.TriangleYellow;
                case "L3B": return FigureEnum.TriangleBlue;
                case "RJ": return FigureEnum.ReversedJ;
                case "RL": return FigureEnum.ReversedL;
                case "RI": return FigureEnum.ReversedI;
                case "RPE": return FigureEnum.ReversedPentaminoEducation;
                case "Empty": return FigureEnum.Empty;
                case "PF": return FigureEnum.PentaminoF;
                case "PI": return FigureEnum.PentaminoI;
                case "PL": return FigureEnum.PentaminoL;
                case "PN": return FigureEnum.PentaminoN;
                case "PP": return FigureEnum.PentaminoP;
                case "PT": return FigureEnum.PentaminoT;
                case "PU": return FigureEnum.PentaminoU;
                case "PV": return FigureEnum.PentaminoV;
                case "PW": return FigureEnum.PentaminoW;
                case "PX": return FigureEnum.PentaminoX;
                case "PY": return FigureEnum.PentaminoY;
                case "PZ": return FigureEnum.PentaminoZ;
                // Sixtamino codes are "6" followed by the two-digit number, so "601" gives
                // Sixtamino01. The single digits further down are separate strings, so "6" gives
                // Number6, not a sixtamino.
                case "601": return FigureEnum.Sixtamino01;
                case "602": return FigureEnum.Sixtamino02;
                case "603": return FigureEnum.Sixtamino03;
                case "604": return FigureEnum.Sixtamino04;
                case "605": return FigureEnum.Sixtamino05;
                case "606": return FigureEnum.Sixtamino06;
                case "607": return FigureEnum.Sixtamino07;
                case "608": return FigureEnum.Sixtamino08;
                case "609": return FigureEnum.Sixtamino09;
                case "610": return FigureEnum.Sixtamino10;
                case "611": return FigureEnum.Sixtamino11;
                case "612": return FigureEnum.Sixtamino12;
                case "613": return FigureEnum.Sixtamino13;
                case "614": return FigureEnum.Sixtamino14;
                case "615": return FigureEnum.Sixtamino15;
                case "616": return FigureEnum.Sixtamino16;
                case "617": return FigureEnum.Sixtamino17;
                case "618": return FigureEnum.Sixtamino18;
                case "619": return FigureEnum.Sixtamino19;
                case "620": return FigureEnum.Sixtamino20;
                case "621": return FigureEnum.Sixtamino21;
                case "622": return FigureEnum.Sixtamino22;
                case "623": return FigureEnum.Sixtamino23;
                case "624": return FigureEnum.Sixtamino24;
                case "625": return FigureEnum.Sixtamino25;
                case "626": return FigureEnum.Sixtamino26;
                case "627": return FigureEnum.Sixtamino27;
                case "628": return FigureEnum.Sixtamino28;
                case "629": return FigureEnum.Sixtamino29;
                case "630": return FigureEnum.Sixtamino30;
                case "631": return FigureEnum.Sixtamino31;
                case "632": return FigureEnum.Sixtamino32;
                case "633": return FigureEnum.Sixtamino33;
                case "634": return FigureEnum.Sixtamino34;
                case "635": return FigureEnum.Sixtamino35;
                case "0": return FigureEnum.Number0;
                case "1": return FigureEnum.Number1;
                case "2": return FigureEnum.Number2;
                case "3": return FigureEnum.Number3;
                case "4": return FigureEnum.Number4;
                case "5": return FigureEnum.Number5;
                case "6": return FigureEnum.Number6;
                case "7": return FigureEnum.Number7;
                case "8": return FigureEnum.Number8;
                case "9": return FigureEnum.Number9;
                // An unrecognised code silently becomes a square rather than raising an error.
                default: return FigureEnum.FigureO;
            }
        }

        /// <summary>
        /// Maps each palette value to a named XNA color. White and WhiteFull have no case of their
        /// own and reach the default, which is also White.
        /// </summary>
        public static Microsoft.Xna.Framework.Color GetColorFromEnum(FigureColorEnum color){
            switch (color)
            {
                case FigureColorEnum.Red: return Microsoft.Xna.Framework.Color.Red;
                case FigureColorEnum.Orange: return Microsoft.Xna.Framework.Color.Orange;
                case FigureColorEnum.Yellow: return Microsoft.Xna.Framework.Color.Yellow;
                case FigureColorEnum.Green: return Microsoft.Xna.Framework.Color.Green;
                case FigureColorEnum.RoyalBlue: return Microsoft.Xna.Framework.Color.RoyalBlue;
                case FigureColorEnum.DarkBlue: return Microsoft.Xna.Framework.Color.DarkBlue;
                case FigureColorEnum.DarkViolet: return Microsoft.Xna.Framework.Color.DarkViolet;
                case FigureColorEnum.Gray: return Microsoft.Xna.Framework.Color.Gray;
                default: return Microsoft.Xna.Framework.Color.White;
            }
        }
        /// <summary>
        /// Returns a second tint for each palette value. FromNonPremultiplied with alpha 255 leaves
        /// the given RGB unchanged, so Red becomes (243, 87, 87). Yellow, Gray and White come back
        /// the same as in GetColorFromEnum, DarkViolet becomes Violet, and WhiteFull falls to the
        /// default White.
        /// </summary>
        public static Microsoft.Xna.Framework.Color GetAltColorFromEnum(FigureColorEnum color){
            switch (color)
            {
                case FigureColorEnum.White: return Microsoft.Xna.Framework.Color.White;
                case FigureColorEnum.Red: return Microsoft.Xna.Framework.Color.FromNonPremultiplied(243,87,87,255);
                case FigureColorEnum.Orange: return Microsoft.Xna.Framework.Color.FromNonPremultiplied(255,186,100,255);
                case FigureColorEnum.Yellow: return Microsoft.Xna.Framework.Color.Yellow;
                case FigureColorEnum.Green: return Microsoft.Xna.Framework.Color.FromNonPremultiplied(82,255,87,255);
                case FigureColorEnum.RoyalBlue: return Microsoft.Xna.Framework.Color.FromNonPremultiplied(82,173,255,255);
                case FigureColorEnum.DarkBlue: return Microsoft.Xna.Framework.Color.FromNonPremultiplied(82,87,255,255);
                case FigureColorEnum.DarkViolet: return Microsoft.Xna.Framework.Color.Violet;
                case FigureColorEnum.Gray: return Microsoft.Xna.Framework.Color.Gray;
                default: return Microsoft.Xna.Framework.Color.White;
            }
        }
        /// <summary>
        /// Maps the ten palette values to tile letters C, D, E, F, H, I, J, L, A and M. Letters B,
        /// G and K are not produced. Any other value gets 'A', the same tile as White.
        /// </summary>
        public static char GetTileIDfromColorEnum(FigureColorEnum color){
            switch (color)
            {
                case FigureColorEnum.Red: return 'C';
                case FigureColorEnum.Orange: return 'D';
                case FigureColorEnum.Yellow: return 'E';
                case FigureColorEnum.Green: return 'F';
                case FigureColorEnum.RoyalBlue: return 'H';
                case FigureColorEnum.DarkBlue: return 'I';
                case FigureColorEnum.DarkViolet: return 'J';
                case FigureColorEnum.Gray: return 'L';
                case FigureColorEnum.White: return 'A';
                case FigureColorEnum.WhiteFull: return 'M';
                default: return 'A';
            }
        }
        /// <summary>
        /// The inverse of GetTileIDfromColorEnum for the ten listed letters, so RoyalBlue becomes
        /// 'H' and back to RoyalBlue. Any other character becomes White, so an unknown tile such as
        /// 'B' turns into White and then into 'A' on the way back.
        /// </summary>
        public static FigureColorEnum GetColorFromTile(char tile){
            switch (tile)
            {
                case 'C': return FigureColorEnum.Red;
                case 'D': return FigureColorEnum.Orange;
                case 'E': return FigureColorEnum.Yellow;
                case 'F': return FigureColorEnum.Green;
                case 'H': return FigureColorEnum.RoyalBlue;
                case 'I': return FigureColorEnum.DarkBlue;
                case 'J': return FigureColorEnum.DarkViolet;
                case 'L': return FigureColorEnum.Gray;
                case 'A': return FigureColorEnum.White;
                case 'M': return FigureColorEnum.WhiteFull;
                default: return FigureColorEnum.White;
            }
        }

        /// <summary>
        /// Draws one of the seven colors in mass_random_tiles with equal chance, using Monocle's
        /// shared Calc.Random, so the results follow whatever state that generator is in.
        /// </summary>
        public static FigureColorEnum GetRandomColor(){
            // The upper bound of Next is exclusive, so with seven entries the index runs from 0 to
            // 6 and never goes past the end of the array.
            return mass_random_tiles[Calc.Random.Next(0, mass_random_tiles.Length)];
        }

    }
}
