using TalraNia.Multitouch.core;
using System;
using System.Reflection;

namespace JallaTec
{
    /// <summary>
    /// T must match the property's runtime type, or the cast in Execute throws.
    /// </summary>
    public class AtomActionChangeProperty<T> : AtomAction
    {
        private string PropertyName;
        private T NewValue;
        private T OldValue;
        private int IdGrid=-1;
        /// <summary>
        /// The old value is not read here; Execute reads it, so redo picks up whatever value the
        /// property holds at that time.
        /// </summary>
        public AtomActionChangeProperty(MagazineGrid grid, string propertiyName, T newValue)
        {
            IdGrid = grid.Id;
            NewValue = newValue;
            PropertyName = propertiyName;
        }

        public override void Execute()
        {
            MagazineGrid grid = Project.Instance.GetChildWithId<MagazineGrid>(IdGrid);
            if (grid == null)
                return;
            
            // Get the runtime type of the grid.
            Type type = grid.GetType();

            // Get the PropertyInfo object by passing the property name.
            PropertyInfo propertyInfo = type.GetProperty(PropertyName);
            // An unknown property name makes both Execute and undo do nothing.
            if (propertyInfo == null)
                return;
            // Get the property value.
            OldValue = (T)propertyInfo.GetValue(grid, null);
            // Set the property value.
            propertyInfo.SetValue(grid, NewValue, null);

        }

        public override void ExecuteUndo()
        {
            MagazineGrid grid = Project.Instance.GetChildWithId<MagazineGrid>(IdGrid);
            if (grid == null)
                return;

            Type type = grid.GetType();

            // Get the PropertyInfo object by passing the property name.
            PropertyInfo propertyInfo = type.GetProperty(PropertyName);
            if (propertyInfo == null)
                return;
            // Set the property value.

            propertyInfo.SetValue(grid, OldValue, null);
            // The old value is cleared after it is restored, so an undo without a new Execute
            // before it writes default(T).
            OldValue = default(T);
        }
    }
}
