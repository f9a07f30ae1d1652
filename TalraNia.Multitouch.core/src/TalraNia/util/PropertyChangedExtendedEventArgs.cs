/*
 * Extends the standard property-change event data with the property's previous and new values,
 * both fixed at construction and typed by T.
 */
namespace TalraNia.util
{
    public class PropertyChangedExtendedEventArgs<T> : System.ComponentModel.PropertyChangedEventArgs
    {
        public virtual T OldValue { get; private set; }

        public virtual T NewValue { get; private set; }

        public PropertyChangedExtendedEventArgs(string propertyName, T oldValue, T newValue)
            : base(propertyName)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
    }
}
