/*
 * Turns any property change on a Position held in the DataContext into a parameterless
 * ChangePosition event. When the DataContext changes, the handler is detached from the old
 * Position and attached to the new one, so only the current Position can raise the event.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TalraNia.util
{
    /// <summary>
    /// Interaction logic for CntPosition.xaml
    /// </summary>
    public partial class CntPosition : UserControl
    {
        public CntPosition()
        {
            InitializeComponent();

            DataContextChanged += new DependencyPropertyChangedEventHandler(Position_DataContextChanged);
        }

        void Position_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            {
                // Detaching first keeps a Position that has been replaced from still raising
                // ChangePosition on this control.
                TalraNia.Multitouch.core.Position position = e.OldValue as TalraNia.Multitouch.core.Position;
                if (position != null)
                {
                    position.PropertyChanged -= new PropertyChangedEventHandler(pos_PropertyChanged);
                }
            }

            {
                TalraNia.Multitouch.core.Position position = e.NewValue as TalraNia.Multitouch.core.Position;
                if (position != null)
                {
                    position.PropertyChanged += new PropertyChangedEventHandler(pos_PropertyChanged);
                }
            }
        }

        void pos_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is dropped, so a change to any property raises the same event.
            if (_ChangePosition != null) _ChangePosition();
        }

        private Action _ChangePosition;
        public event Action ChangePosition
        {
            add
            {
                _ChangePosition += value;
            }
            remove
            {
                _ChangePosition -= value;
            }
        }
    }
}
