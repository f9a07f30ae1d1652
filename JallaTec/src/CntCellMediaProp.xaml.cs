/*
 * A user control that, when loaded at run time, listens to the project's property changes and
 * handles the current "State" once right away; position changes flag the main grid's content
 * children for update.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace JallaTec
{
    public partial class CntCellMediaProp : UserControl
    {
        public CntCellMediaProp()
        {
            InitializeComponent();
            Loaded += CntCellMediaProp_Loaded;
            // Unlike the project subscription, this handler is attached in the constructor, so it
            // is attached even in design mode.
            CntPositionInit.ChangePosition += CntPositionInit_ChangePosition;
        }

        void CntPositionInit_ChangePosition()
        {
            Project.Instance.GridMain.InvalidateUpdateContentChild = true;
        }

        void CntCellMediaProp_Loaded(object sender, RoutedEventArgs e)
        {
            // In the designer, it returns before touching Project.Instance.
            if (App.IsInDesignMode) return;

            Project.Instance.PropertyChanged += Instance_PropertyChanged;

            // A synthetic "State" change with a null sender handles the state the project already
            // has, without waiting for the next real change.
            this.Instance_PropertyChanged(null, new PropertyChangedEventArgs("State"));
        }

        void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            #region
            switch (e.PropertyName)
            {
                case "State":
                    switch (Project.Instance.State)
                    {
                        default:

                            break;
                    }
                    break;
                default:
                    break;
            }
            #endregion
        }
    }
}
