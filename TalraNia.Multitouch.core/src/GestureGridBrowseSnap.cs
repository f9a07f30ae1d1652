/*
 * Turns a short drag on a snapping grid into a page turn. On the first touch it records the
 * content's scroll position. On the last touch it compares the current position with that record.
 * It acts only when the drag stayed within half a snap cell. It measures the offset either as a
 * fraction of the cell or in scaled pixels, and checks it against ToBrowseX and ToBrowseY to
 * choose a direction. It then asks the parent grid to go to the next page, unless the grid is
 * already navigating. Cursor events that come from a remove-all or a transfer are ignored.
 */
namespace TalraNia.Multitouch.core
{
    using System;
    using System.Windows;
    using System.Windows.Media.Animation;

    public class GestureGridBrowseSnap : GestureGrid
    {
        /// <summary>
        /// Content position at the first touch, stored as the negated transform location so that it
        /// reads as a scroll offset.
        /// </summary>
        private Point FirstPosition;
        public MODE Mode = MODE.PIXELS;
        public double ToBrowseX = 200.0;
        public double ToBrowseY = 200.0;

        public override void FiredEvent(EventGestureBase e)
        {
            base.FiredEvent(e);
            if (e is EventGestureCursor)
            {
                EventGestureCursor cursor = e as EventGestureCursor;
                TangiblePoint tangiblePoint = cursor.TangiblePoint;
                if ((cursor.Param != EventGestureCursor.PARAM.FROM_REMOVE_ALL) && (cursor.Param != EventGestureCursor.PARAM.FROM_TRANFERT))
                {
                    if (cursor.Type == EventGestureCursor.TYPE.FIRST_TOUCH)
                    {
                        this.FirstPosition = this.ParentGrid.GetTransformContent().Location;
                        this.FirstPosition = new Point(-this.FirstPosition.X, -this.FirstPosition.Y);
                    }
                    else if (cursor.Type == EventGestureCursor.TYPE.LAST_TOUCH)
                    {
                        // Both positions are negated the same way, so the offset is the distance
                        // the content scrolled during this drag.
                        Size snapSize = this.ParentGrid.SnapSize;
                        Point location = this.ParentGrid.GetTransformContent().Location;
                        location = new Point(-location.X, -location.Y);
                        GestureEvent.DIRECTION? direction = null;
                        Vector offset = location - this.FirstPosition;
                        // A drag of more than half a cell in either axis is left alone here.
                        // Example: with a 400-wide cell, an X offset of 250 exceeds 200, so no
                        // direction is chosen.
                        if (!((Math.Abs(offset.X) > (snapSize.Width / 2.0)) || (Math.Abs(offset.Y) > (snapSize.Height / 2.0))))
                        {
                            Vector measured = offset;
                            // In this mode the measured value is a fraction of the cell and is at
                            // most 0.5, so a threshold only triggers if it is below 0.5.
                            if (this.Mode == MODE.PERCENTUAL)
                            {
                                measured = new Vector(offset.X / snapSize.Width, offset.Y / snapSize.Height);
                            }
                            else if (this.Mode == MODE.PIXELS)
                            {
                                // The offset is scaled by ParentScale, and the scaled value also
                                // replaces the offset passed to GotoPage. Example: 120 at scale 2
                                // gives 240, which is above 200, so the direction is
                                // RIGHT_TO_LEFT.
                                measured = new Vector(offset.X * this.ParentGrid.ParentScale, offset.Y * this.ParentGrid.ParentScale);
                                offset = measured;
                            }
                            // The checks run in order and each can overwrite the last, so a
                            // vertical direction wins when both axes pass their threshold.
                            if (measured.X > this.ToBrowseX)
                            {
                                direction = GestureEvent.DIRECTION.RIGHT_TO_LEFT;
                            }
                            if (measured.X < -this.ToBrowseX)
                            {
                                direction = GestureEvent.DIRECTION.LEFT_TO_RIGHT;
                            }
                            if (measured.Y > this.ToBrowseY)
                            {
                                direction = GestureEvent.DIRECTION.BOTTOM_TO_TOP;
                            }
                            if (measured.Y < -this.ToBrowseY)
                            {
                                direction = GestureEvent.DIRECTION.TOP_TO_BOTTOM;
                            }
                            // The direction is dropped while the grid is already in a goto or in a
                            // parent move, so two page turns never overlap.
                            if (direction.HasValue && !this.ParentGrid.IsInGotoOrParent)
                            {
                                this.ParentGrid.GotoPage(tangiblePoint.PointCurrent.Location, direction.Value, this.ParentGrid.SnapSize, offset, null, 20);
                            }
                        }
                    }
                }
            }
        }

        public override void OnAdd()
        {
            base.OnAdd();
        }

        public override void OnRemove()
        {
            base.OnRemove();
        }

        public enum MODE
        {
            PERCENTUAL,
            PIXELS
        }
    }
}
