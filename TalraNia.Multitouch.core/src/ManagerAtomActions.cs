/*
 * Keeps one process-wide undo/redo history of AtomAction objects and runs them. AddAction executes
 * a new action and drops any redo branch, while Undo and Foward walk CurrentIndex back and forth
 * calling ExecuteUndo and Execute. The static fields are shared by all callers, and IsInUndo
 * changes what CurrentIndex points at, so the three methods must keep them in step.
 * AtomActionTabPosition is the concrete action here: it records where each Tab started and where
 * it should end, and writes one or the other into Tab.PositionInit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TalraNia.Multitouch.core
{
    public static class ManagerAtomActions
    {
        /// <summary>
        /// Largest number of actions kept. Once History grows past it, the oldest action is
        /// disposed and dropped, one per AddAction.
        /// </summary>
        public static int MaxUndo = 50;
        /// <summary>
        /// When false, CurrentIndex is the last applied action. When true, it is the action most
        /// recently undone, so only the entries before it are still applied.
        /// </summary>
        static bool IsInUndo = false;
        static List<AtomAction> History = new List<AtomAction>();
        static int CurrentIndex = 0;

        public static void AddAction(AtomAction action)
        {
            // Actions that report no change never enter the history and are not executed.
            if (!action.IsUsefull()) return;
            // In undo mode the action at CurrentIndex has already been undone, so it and
            // everything after it are discarded. For example, A,B,C with C undone (index 2) leaves
            // A,B before the new action.
            if (IsInUndo)
            {
                RemoveRange(CurrentIndex, History.Count - CurrentIndex);
            }
            else if (CurrentIndex < History.Count - 1)
            {
                // Outside undo mode, only the entries after CurrentIndex are redo entries to drop.
                RemoveRange(CurrentIndex + 1, History.Count - 1 - CurrentIndex);
            }

            IsInUndo = false;
            History.Add(action);
            action.Execute();

            if (History.Count > MaxUndo)
            {
                History[0].Dispose();
                History.RemoveAt(0);
            }

            // The new action becomes the last applied one, which matches IsInUndo being false.
            CurrentIndex = History.Count - 1;
        }

        /// <summary>
        /// Disposes each removed action before taking it out of the list. start and count must lie
        /// inside History.
        /// </summary>
        private static void RemoveRange(int start, int count)
        {
            for (int i = start; i < start + count; i++)
            {
                History[i].Dispose();
            }
            History.RemoveRange(start, count);
        }

        public static void Undo()
        {
            // The first action is already undone, so there is nothing further back.
            if (CurrentIndex == 0 && IsInUndo) return;

            // On entering undo mode, the last applied action is undone in place, and only a second
            // Undo in a row steps back. With A,B,C at index 2, the first Undo reverts C at 2 and
            // the second reverts B at 1.
            if (IsInUndo) CurrentIndex--;
            if (CurrentIndex < 0) CurrentIndex = 0;

            IsInUndo = true;

            // Guards the empty history, where index 0 has no entry. IsInUndo is still left true.
            if (CurrentIndex >= History.Count)
                return;

            History[CurrentIndex].ExecuteUndo();
        }

        /// <summary>
        /// Redoes the next action. In undo mode that is the entry at CurrentIndex itself, otherwise
        /// the one after it. After undoing C and B (index 1), Foward executes B at 1, then C at 2,
        /// then stops.
        /// </summary>
        public static void Foward()
        {
            if (History.Count == 0) return;
            if (CurrentIndex == History.Count - 1 && !IsInUndo) return;

            if (!IsInUndo) CurrentIndex++;
            IsInUndo = false;

            History[CurrentIndex].Execute();
        }

        public static void Clear()
        {
            History.Clear();
            CurrentIndex = 0;
            IsInUndo = false;
        }
    }

    /// <summary>
    /// An undoable step. Execute applies it and ExecuteUndo reverts it. IsUsefull lets AddAction
    /// skip no-op steps, and Dispose runs when the manager drops the action from its history.
    /// </summary>
    public abstract class AtomAction : IDisposable
    {
        public abstract void Execute();
        public abstract void ExecuteUndo();
        public virtual bool IsUsefull()
        {
            return true;
        }
        public virtual void Dispose()
        {
        }
    }

    public class AtomActionTabPosition : AtomAction
    {
        public class TabAction
        {
            public Tab Tab;
            public Position StartPosition;
            public Position EndPosition;
        }

        public TabAction[] Tabs;

        public AtomActionTabPosition(Tab tab) : this(new Tab[] { tab })
        { }
        /// <summary>
        /// StartPosition is read from each tab's PositionInit here, so the action must be built
        /// before the tabs are moved.
        /// </summary>
        public AtomActionTabPosition(Tab[] tabs)
        {
            Tabs = (from t in tabs
                    select new TabAction() { Tab = t, StartPosition = t.PositionInit.GetDuplicate() }).ToArray();
        }

        public override bool IsUsefull()
        {
            // Returns false only when every tab's start equals its end, so AddAction ignores a
            // move that changed nothing.
            return !Tabs.All(ta => ta.StartPosition.IsEqual(ta.EndPosition));
        }

        /// <summary>
        /// Takes each tab's current PositionInit as its end, for tabs that were moved directly
        /// before the action is added.
        /// </summary>
        public void SetPosition()
        {
            for (int i = 0; i < Tabs.Length; i++)
            {
                TabAction ta = Tabs[i];
                ta.EndPosition = ta.Tab.PositionInit.GetDuplicate();
            }
        }

        /// <summary>
        /// Each non-null argument replaces that part of the end, and the first call seeds the end
        /// from the start. X and Y are filled from the start location, so a start of (10,20) with
        /// only locationX 5 gives an end location of (5,20).
        /// </summary>
        public void SetPosition(double? locationX, double? locationY, double? rotation, double? scaleX, double? scaleY)
        {
            for (int i = 0; i < Tabs.Length; i++)
            {
                TabAction ta = Tabs[i];
                if (ta.EndPosition == null) ta.EndPosition = ta.StartPosition.GetDuplicate();

                if (locationX != null || locationY != null)
                {
                    Point p = ta.StartPosition.Location;
                    if (locationX != null) p.X = locationX.Value;
                    if (locationY != null) p.Y = locationY.Value;
                    ta.EndPosition.Location = p;
                }
                if (rotation != null) ta.EndPosition.Rotation = rotation.Value;
                if (scaleX != null) ta.EndPosition.ScaleX = scaleX.Value;
                if (scaleY != null) ta.EndPosition.ScaleY = scaleY.Value;
            }
        }
        public void SetPosition(Point? location, double? rotation, double? scaleX, double? scaleY)
        {
            for (int i = 0; i < Tabs.Length; i++)
            {
                TabAction ta = Tabs[i];
                if (ta.EndPosition == null) ta.EndPosition = ta.StartPosition.GetDuplicate();

                if (location != null) ta.EndPosition.Location = location.Value;
                if (rotation != null) ta.EndPosition.Rotation = rotation.Value;
                if (scaleX != null) ta.EndPosition.ScaleX = scaleX.Value;
                if (scaleY != null) ta.EndPosition.ScaleY = scaleY.Value;
            }
        }
        public void SetPosition(Point? location, double? rotation, double? scale)
        {
            SetPosition(location, rotation, scale, scale);
        }

        /// <summary>
        /// Relative variant: it offsets the end location, adds to the rotation and multiplies the
        /// scales, so repeated calls accumulate. For example, scale 2 and then 0.5 leaves the end
        /// scale where it began.
        /// </summary>
        public void SetPositionOffset(Vector? location, double? rotation, double? scaleX, double? scaleY)
        {
            for (int i = 0; i < Tabs.Length; i++)
            {
                TabAction ta = Tabs[i];
                if (ta.EndPosition == null) ta.EndPosition = ta.StartPosition.GetDuplicate();

                if (location != null) ta.EndPosition.LocationOffset(location.Value.X, location.Value.Y);
                if (rotation != null) ta.EndPosition.Rotation += rotation.Value;
                if (scaleX != null) ta.EndPosition.ScaleX *= scaleX.Value;
                if (scaleY != null) ta.EndPosition.ScaleY *= scaleY.Value;
            }
        }
        public void SetPositionOffset(Vector? location, double? rotation, double? scale)
        {
            SetPositionOffset(location, rotation, scale, scale);
        }

        /// <summary>
        /// Writes each end position into its tab, and sets the grid root's
        /// InvalidateUpdateContentChild flag when the tab's parent is a TangibleGrid.
        /// </summary>
        public override void Execute()
        {
            for (int i = 0; i < Tabs.Length; i++)
            {
                TabAction ta = Tabs[i];
                ta.Tab.PositionInit = ta.EndPosition.GetDuplicate();

                var grid = ta.Tab.ParentTangible as TangibleGrid;
                if (grid != null) grid.GridRoot.InvalidateUpdateContentChild = true;
            }
        }

        public override void ExecuteUndo()
        {
            for (int i = 0; i < Tabs.Length; i++)
            {
                TabAction ta = Tabs[i];
                ta.Tab.PositionInit = ta.StartPosition.GetDuplicate();

                var grid = ta.Tab.ParentTangible as TangibleGrid;
                if (grid != null) grid.GridRoot.InvalidateUpdateContentChild = true;
            }
        }
    }
}
