/*
 * Animates a TangibleGrid hierarchy from one cell to another by chaining GridScale zoom animations
 * through their completion callbacks. Start sorts the move into one of three kinds: backing out to
 * a grid that contains the start, walking down to a cell inside the start, or backing out to the
 * common cell and then walking down. Back zooms once onto a target grid. Foward descends one level
 * per step, calling itself again from each animation's end callback, and invokes the caller's
 * callback when the walk ends. First, LoopFoward and ZoomLastGrid carry state between these
 * asynchronous steps, and Start resets them at the beginning of each run.
 */
using System;
using System.Linq;
using System.Windows.Media.Animation;

namespace TalraNia.Multitouch.core
{
    public class GridAnimationToCell : GridAnimation
    {
        /// <summary>
        /// Frame counts per step: the first descent step uses 15, middle steps use 10, and a jump
        /// back uses 25.
        /// </summary>
        private const double FramesCellToCellStart = 15.0;

        private const double FramesCellToCellEnd = 15.0;

        private const double FramesCellToCell = 10.0;

        private const double FramesCellToCellBack = 25.0;

        private const double FramesChildVisible = 10.0;

        /// <summary>
        /// The first descent step eases in with exponent 5, so it starts slowly and speeds up.
        /// </summary>
        private static EasingFunctionBase EasingCellToCellStart = new ExponentialEase
        {
            Exponent = 5.0,
            EasingMode = EasingMode.EaseIn
        };

        private static EasingFunctionBase EasingCellToCellEnd = new ExponentialEase
        {
            Exponent = 5.0,
            EasingMode = EasingMode.EaseOut
        };

        /// <summary>
        /// Middle descent steps hand GridScale a null easing.
        /// </summary>
        private static EasingFunctionBase EasingCellToCell = null;

        private static EasingFunctionBase EasingCellToCellBack = new ExponentialEase
        {
            Exponent = 5.0,
            EasingMode = EasingMode.EaseInOut
        };

        private static EasingFunctionBase EasingChildVisible = new ExponentialEase
        {
            Exponent = 5.0,
            EasingMode = EasingMode.EaseInOut
        };

        /// <summary>
        /// May be null, in which case Start descends from the grid it is passed instead.
        /// </summary>
        public ICell CellStart;

        public ICell CellDest;

        /// <summary>
        /// When set, a destination grid is only zoomed into if its PreviewState is SHOW; otherwise
        /// the callback runs with no animation.
        /// </summary>
        public bool ZoomOnlyForPreview;

        /// <summary>
        /// Last grid targeted by Back or by the zoom inside Foward; Start clears it.
        /// </summary>
        public TangibleGrid ZoomLastGrid;

        /// <summary>
        /// When the next step is the destination itself, the parent grid zooms onto that cell
        /// instead of descending further.
        /// </summary>
        public bool ZoomInCell;

        public bool PanInCenter;

        /// <summary>
        /// Counts retries of GotoCellChildVisible at the current level; it is reset to 0 whenever
        /// the walk moves on.
        /// </summary>
        private int LoopFoward = 0;

        public bool ZoomHaveBorder = true;

        /// <summary>
        /// Ensures only the first Foward step of a run uses the start frames and easing.
        /// </summary>
        private bool First = true;

        public override void Start(TangibleGrid grid)
        {
            TangibleGrid gridStart = this.CellStart as TangibleGrid;
            TangibleGrid gridDest = this.CellDest as TangibleGrid;
            this.First = true;
            this.ZoomLastGrid = null;
            this.LoopFoward = 0;
            // There is nothing to animate, so completion is signalled at once.
            if (this.CellDest == null || this.CellStart == this.CellDest)
            {
                if (this.CallBackToEnd != null)
                {
                    this.CallBackToEnd();
                }
                return;
            }
            else
            {
                // With no start the walk goes down from the given grid, unless that grid is itself
                // the destination.
                if (this.CellStart == null)
                {
                    this.Foward((grid != this.CellDest) ? grid : null, this.CellDest, this.CallBackToEnd);
                    return;
                }
                // A destination grid with no parent is the root, so it is reset with
                // GotoZeroPosition rather than zoomed to as a cell.
                if (this.CellDest.ParentGrid == null && gridDest != null)
                {
                    gridDest.GotoCallBackEnd = this.CallBackToEnd;
                    gridDest.GotoZeroPosition();
                    return;
                }
                // A positive HaveDescendant result means the start lies inside the destination
                // grid, so the move is outward only.
                if (gridDest != null && gridDest.HaveDescendant(this.CellStart) > 0)
                {
                    this.Back(grid, this.CellDest, this.CallBackToEnd);
                    return;
                }
                if (gridStart != null && gridStart.HaveDescendant(this.CellDest) > 0)
                {
                    this.Foward(gridStart, this.CellDest, this.CallBackToEnd);
                    return;
                }
                // A start cell that is not a grid is replaced by its parent grid, so the
                // common-cell lookup runs on a grid.
                if (gridStart == null)
                {
                    gridStart = this.CellStart.ParentGrid;
                }
                ICell commonCell = gridStart.GetCellCommon(this.CellDest);
                // The caller's callback is deferred: it runs only after Back reaches the common
                // cell and Foward has then descended to the destination.
                Action callBackToEnd = delegate
                {
                    this.Foward(commonCell as TangibleGrid, this.CellDest, this.CallBackToEnd);
                };
                this.Back(grid, commonCell, callBackToEnd);
                return;
            }
        }

        private void Back(TangibleGrid grid, ICell end, Action callback)
        {
            TangibleGrid tangibleGrid = end as TangibleGrid;
            if (tangibleGrid == null)
            {
                return;
            }
            this.ZoomLastGrid = tangibleGrid;
            tangibleGrid.GridScale.GotoEasing = EasingCellToCellBack;
            tangibleGrid.GridScale.GotoAnimationFrames = FramesCellToCellBack;
            tangibleGrid.GridScale.GotoCallBackEnd = callback;
            tangibleGrid.GridScale.GotoCell(end, true, true, TangibleGrid.CELL_HORIZZONTAL_ALLIGN.CENTER, TangibleGrid.CELL_VERTICAL_ALLIGN.CENTER);
        }

        private void Foward(TangibleGrid grid, ICell cell, Action callback)
        {
            ICell cellNext = null;
            TangibleGrid tgNext = null;
            double frames = FramesCellToCell;
            EasingFunctionBase easing = EasingCellToCell;
            // The lambda captures frames and easing as variables, so values assigned further down
            // for the first step are the ones it uses. It zooms grid's own GridScale onto grid,
            // using grid's column and row in its parent.
            Action cellContent = delegate
            {
                this.LoopFoward = 0;
                this.ZoomLastGrid = grid;
                grid.ParentGrid.GetCellContentRelative(grid, out int column, out int row);
                grid.GridScale.GotoAnimationFrames = frames;
                grid.GridScale.GotoEasing = easing;
                grid.GridScale.GotoCell(grid, column, row, true, true, TangibleGrid.CELL_HORIZZONTAL_ALLIGN.CENTER, TangibleGrid.CELL_VERTICAL_ALLIGN.CENTER, this.ZoomHaveBorder);
            };
            // A null grid ends the walk; this also happens when the previous step's next cell was
            // not a grid.
            if (grid == null)
            {
                if (callback != null)
                {
                    callback();
                }
                return;
            }
            // The destination has been reached as a grid; at this point frames and easing still
            // hold the middle-step values.
            if (grid == cell)
            {
                TangibleGrid tangibleGrid = cell as TangibleGrid;
                if (!this.ZoomOnlyForPreview || (tangibleGrid != null && tangibleGrid.PreviewState == TangibleGrid.PREVIEW_STATE.SHOW))
                {
                    grid.GridScale.GotoCallBackEnd = callback;
                    cellContent();
                }
                else if (callback != null)
                {
                    callback();
                }
                return;
            }
            // The first element is used as the next cell one level below grid on the way to cell.
            // A null result stops the walk without calling back, while an empty array ends it with
            // the callback.
            ICell[] cellDescendant = grid.GetCellDescendant(cell, true);
            if (cellDescendant == null)
            {
                return;
            }
            if (cellDescendant.Length == 0)
            {
                if (callback != null)
                {
                    callback();
                }
                return;
            }
            cellNext = cellDescendant[0];
            tgNext = cellNext as TangibleGrid;
            if (this.First)
            {
                frames = FramesCellToCellStart;
                easing = EasingCellToCellStart;
                this.First = false;
            }
            if (grid == cell)
            {
                frames = FramesCellToCellEnd;
                easing = EasingCellToCellEnd;
            }
            // With the preview shown, grid is zoomed into, and the walk continues one level down
            // from that animation's end callback.
            if (grid.PreviewState == TangibleGrid.PREVIEW_STATE.SHOW)
            {
                grid.GridScale.GotoCallBackEnd = delegate
                {
                    this.Foward(tgNext, cell, callback);
                };
                cellContent();
                return;
            }
            // If the child cannot be brought into view, or the retries are used up, the code steps
            // straight down a level. The completion delegate retries this same level at most twice
            // more, while LoopFoward is 1 or 2; at 3 the walk steps down.
            if (this.LoopFoward > 2 || !grid.GotoCellChildVisible(cellNext, delegate
            {
                this.LoopFoward++;
                this.Foward(grid, cell, callback);
            }, this.PanInCenter))
            {
                // Once LoopFoward exceeds 2, the short-circuit skips GotoCellChildVisible entirely
                // and control reaches this point directly.
                this.LoopFoward = 0;
                if (cell == cellNext && this.ZoomInCell)
                {
                    // The parent grid zooms onto the destination cell at its own column and row,
                    // and the caller's callback fires when this zoom ends.
                    cell.ParentGrid.GetCellContentRelative(cell, out int column, out int row);
                    cell.ParentGrid.GridScale.GotoAnimationFrames = frames;
                    cell.ParentGrid.GridScale.GotoEasing = easing;
                    cell.ParentGrid.GridScale.GotoCallBackEnd = callback;
                    cell.ParentGrid.GridScale.GotoCell(cell, column, row, true, true, TangibleGrid.CELL_HORIZZONTAL_ALLIGN.CENTER, TangibleGrid.CELL_VERTICAL_ALLIGN.CENTER, this.ZoomHaveBorder);
                    return;
                }
                // Steps down without animating this level; if cellNext is not a grid, tgNext is
                // null and the next call only runs the callback.
                this.Foward(tgNext, cell, callback);
            }
        }
    }
}
