/*
 * Spreads lethal lightning through the settled blocks of the field, starting from the bottom row.
 * Initialize must run first, because it stores the grid and level that every cell uses and sizes
 * the map to the field. AddBlock registers blocks in that map. CheckMap then seeds cells on the
 * bottom row, walks their orthogonal neighbours breadth-first, and turns each reached cell into a
 * Lightning that kills the player on touch. DebugRender writes each cell's state and nesting level
 * at its position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.BelveRel.Celestris;

internal class FinalBattleController {
    /// <summary>
    /// A cell's state goes from Block to Ready to Electricified; nlev counts the steps from a start
    /// cell, and a start cell has level 1.
    /// </summary>
    public class FinalBattleCell {
        private TetrisBlock block;
        private Lightning lightning;
        private FinalBlockState state;
        private int x;
        private int y;
        private int nlev;

        public FinalBattleCell(int x, int y, TetrisBlock block) {
            this.x = x;
            this.y = y;
            this.block = block;
            state = FinalBlockState.Block;
        }

        public void SetState(FinalBlockState state, int nlev) {
            this.state = state;
            this.nlev  = nlev;
        }

        public void CreateLightning() {
            // A cell leaves Ready as soon as it ignites, so a second call cannot spawn a second
            // Lightning for it.
            if(state != FinalBlockState.Ready) return;
            state     = FinalBlockState.Electricified;
            lightning = new Lightning(grid.GetCellPosition(x, y), 16, 16, null, 0f);
            // The hitbox reaches 2 px past the 16 px cell on the left and right and 3 px above and
            // below, and the player's death point is the lightning's centre.
            lightning.Add(new PlayerCollider(player => Methods.PlayerDieFromPoint(player, lightning.Center), new Hitbox(20, 22, -2, -3)));
            level.Add(lightning);
        }

        public string GetDebugInfo() { return state + "." + nlev; }
        public FinalBlockState GetState { get { return state; } }

        public int GetX { get { return x; } }
        public int GetY { get { return y; } }
        public int GetNestingLevel { get { return nlev; } set { nlev = value; } }
    }

    static CelestrisGridEntity grid;
    static Level level;

    static List<FinalBattleCell> list_cells_check;
    static FinalBattleCell[,] map;

    public static void Initialize(CelestrisGridEntity grid, Level level) {
        FinalBattleController.grid  = grid;
        FinalBattleController.level = level;
        list_cells_check            = new List<FinalBattleCell>();
        map                         = new FinalBattleCell[grid.GetFieldWidth, grid.GetFieldHeight];
    }

    public static void AddBlock(TetrisBlock block) {
        int x = block.GetCX, y = block.GetCY;
        // The first block registered at a position keeps it; blocks outside the field or on a
        // filled position are ignored.
        if(x < 0 || y < 0 || x >= grid.GetFieldWidth || y >= grid.GetFieldHeight || map[x, y] != null) return;
        map[x, y] = new FinalBattleCell(x, y, block);
    }

    public static void CheckMap() {
        int w = map.GetLength(0), h = map.GetLength(1);
        // ignite bottom corners
        for(int i = 0; i < 6; i++) {
            // These are columns 0 to 5 from each side of the bottom row; the Contains check in
            // CheckStartCell stops a cell reached from both sides from being queued twice.
            CheckStartCell(i    , h - 1);
            CheckStartCell(w - 1 - i, h - 1);
        }
        // ignite near blocks
        for(int i = 0; i < list_cells_check.Count; i++) {
            // The list grows while this loop runs, which makes the loop a breadth-first walk: a
            // start cell at level 1 appends its Block neighbours at level 2, and they append
            // theirs at level 3.
            FinalBattleCell cell = list_cells_check[i];

            int x = cell.GetX, y = cell.GetY;
            for(int r = 0; r < 4; r++) {
                int xnew = 0, ynew = 0;
                switch(r) {
                    case 0:   xnew = -1;     break;
                    case 1:   xnew = 1;      break;
                    case 2:   ynew = -1;     break;
                    case 3:   ynew = 1;      break;
                }
                int xn = x + xnew, yn = y + ynew;
                // Only neighbours still in Block state are promoted, so a cell that is already
                // Ready or Electricified is not appended again.
                if(xn >= 0 && yn >= 0 && xn < w && yn < h && map[xn, yn] != null && map[xn, yn].GetState == FinalBlockState.Block) {
                    map[xn, yn].SetState(FinalBlockState.Ready, cell.GetNestingLevel + 1);
                    list_cells_check.Add(map[xn, yn]);
                }
            }
            // Start cells stay in Block state, so they ignite only if a neighbour processed later
            // marks them Ready.
            if(cell != null && cell.GetState == FinalBlockState.Ready) cell.CreateLightning();
        }
    }

    private static void CheckStartCell(int x, int y) {
        if(map[x, y] != null && !list_cells_check.Contains(map[x, y])) {
            list_cells_check.Add(map[x, y]);
            map[x, y].SetState(FinalBlockState.Block, 1);
        }
    }

    public static void DebugRender() {
        if(map == null) return;
        int w = map.GetLength(0), h = map.GetLength(1);

        for(int x = 0; x < w; x++)
        for(int y = 0; y < h; y++)
            if(map[x, y] != null) Methods.DrawText(grid.GetCellPosition(x, y), map[x, y].GetDebugInfo(), Color.White);
    }
}
