using System;
using TalraNia.Multitouch.WPF;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace TalraNia.util
{
    /// <summary>
    /// Number user control.
    /// </summary>
    public class CntNumber : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when information about a property has changed.
        /// </summary>
        /// <param name="info">Information.</param>
        protected void NotifyPropertyChanged(String info)
        {
            if (null != this.PropertyChanged)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Occurs when value is changed.
        /// </summary>
        public event Action UpdateValue;

        #endregion

        #region Attributes

        /// <summary>
        /// Main window parent of this control.
        /// </summary>
        private Window WinParent { get { return IIUtilWPF.FindVisualParent<Window>(this); } }

        /// <summary>
        /// Value text box.
        /// </summary>
        private TextBox TxtValue;

        /// <summary>
        /// Up button.
        /// </summary>
        private RepeatButton BttUp;

        /// <summary>
        /// Down button.
        /// </summary>
        private RepeatButton BttDown;

        /// <summary>
        /// Old mouse position.
        /// </summary>
        private Point OldPos = new Point(0, 0);

        /// <summary>
        /// Starting mouse position.
        /// </summary>
        private Point StartPos;

        private int cont;

        #endregion


        #region Constructors

        static CntNumber()
        {
            // The default template, holding the parts that OnApplyTemplate looks up, is in
            // Themes/Generic.xaml; CntDouble and CntInteger inherit this key.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CntNumber), new FrameworkPropertyMetadata(typeof(CntNumber)));
        }

        /// <summary>
        /// Constructor for the CntNumber class.
        /// </summary>
        public CntNumber()
        {
            // EVENTS ***********************************

            // Preview key down.
            this.PreviewKeyDown += new KeyEventHandler(CntNumber_PreviewKeyDown);

            // Preview text input.
            this.PreviewTextInput += new TextCompositionEventHandler(CntNumber_PreviewTextInput);

            // Preview mouse wheel.
            this.PreviewMouseWheel += new MouseWheelEventHandler(CntNumber_MouseWheel);

            // Preview enter.
            this.PreviewGotKeyboardFocus += new KeyboardFocusChangedEventHandler(CntNumber_PreviewGotKeyboardFocus);

            // Preview exit.
            this.PreviewLostKeyboardFocus += new KeyboardFocusChangedEventHandler(CntNumber_PreviewLostKeyboardFocus);

            // Preview mouse down.
            this.PreviewMouseDown += new MouseButtonEventHandler(CntNumber_PreviewMouseDown);

            // Data context changed.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(CntNumber_DataContextChanged);
        }


        #endregion

        #region Content Changed

        /// <summary>
        /// Until the template has been applied there is no text box, so a new data context changes
        /// nothing here. OnApplyTemplate later reads the value itself.
        /// </summary>
        private void CntNumber_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (null != TxtValue)
            {
                TxtValue.Text = GetValueString();
            }
        }

        #endregion


        #region Apply Template

        /// <summary>
        /// Called when template is aplicated.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Value.
            TxtValue = this.Template.FindName("_PART_Txt", this) as TextBox;
            // Template parts are optional. Without "_PART_Txt" the control still reacts to keys,
            // the wheel and dragging, but shows no text.
            if (null != TxtValue)
            {
                TxtValue.Text = GetValueString();
            }

            // Up.
            BttUp = this.Template.FindName("_PART_BttUp", this) as RepeatButton;
            if (null != BttUp) { BttUp.Click += new RoutedEventHandler(BttUp_Click); }

            // Down.
            BttDown = this.Template.FindName("_PART_BttDown", this) as RepeatButton;
            if (null != BttDown) { BttDown.Click += new RoutedEventHandler(BttDown_Click); }

        }

        #endregion


        #region Manage Data

        /// <summary>
        /// Method to increment value.
        /// </summary>
        protected virtual void IncrementValue()
        {
            // The base class holds no value and only raises UpdateValue. Overrides that change a
            // stored value have to call the base for listeners to be notified.
            if (null != UpdateValue) { UpdateValue(); }
        }

        /// <summary>
        /// Method to decrement value.
        /// </summary>
        protected virtual void DecrementValue()
        {
            if (null != UpdateValue) { UpdateValue(); }
        }

        /// <summary>
        /// Method to change value.
        /// </summary>
        /// <param name="delta">Value to change.</param>
        protected virtual void ChangeValue(double delta)
        {
            // The delta is the per-move pixel offset from the drag handler, so it can be negative,
            // zero or fractional.
            if (null != UpdateValue) { UpdateValue(); }
        }

        /// <summary>
        /// Method to update value from string.
        /// </summary>
        /// <param name="value">New value to set.</param>
        /// <returns>True if update was possible. False otherwise.</returns>
        protected virtual bool SetValueString(string value)
        {
            // The base accepts any text. The focus-loss handler therefore restores the displayed
            // text only when an override returns false.
            return true;
        }

        /// <summary>
        /// Method to get value as string.
        /// </summary>
        /// <returns>Value as string.</returns>
        protected virtual string GetValueString()
        {
            return string.Empty;
        }

        #endregion


        #region Events

        /// <summary>
        /// Only Allows numbers to 
        /// be entered in the box
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The arguments of the event.</param>
        private void CntNumber_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled stops the characters from reaching the text box, so
            // rejected keystrokes never appear.
            e.Handled = !AreAllValidNumericChars(e.Text);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Check if string contain only numbers.
        /// </summary>
        /// <param name="str">String to chech.</param>
        /// <returns>True if string contain only numbers. False otherwise.</returns>
        private bool AreAllValidNumericChars(string str)
        {
            // Only single characters are checked, not where they appear. "1-2.3.4" can be typed,
            // and rejecting it is left to SetValueString when focus is lost. Char.IsNumber also
            // accepts Unicode digits and numeric symbols beyond 0-9. An empty composition passes.
            foreach (char c in str)
                if (c != '.' && c != '-' && !Char.IsNumber(c)) { return false; }

            return true;
        }

        /// <summary>
        /// When focus is lost.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The arguments of the event.</param>
        private void CntNumber_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Constraint.
            if (null != this.TxtValue && !SetValueString(this.TxtValue.Text)) { this.TxtValue.Text = GetValueString(); }
        }

        /// <summary>
        /// On PreviewKeyDown event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The arguments of the event.</param>
        private void CntNumber_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Up and Down are handled so they do not move the caret or focus. Selecting all
            // afterwards lets the next typed digits replace the whole value.
            switch (e.Key)
            {
                case System.Windows.Input.Key.Down:
                    DecrementValue();
                    if (null != TxtValue) { TxtValue.SelectAll(); }
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.Up:
                    IncrementValue();
                    if (null != TxtValue) { TxtValue.SelectAll(); }
                    e.Handled = true;
                    break;
                case Key.Enter:
                    {
                        // Moving focus away makes the lost-focus handler validate and commit the
                        // typed text, so Enter acts as "confirm and go next".
                        TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                        // The focused element is normally the inner text box, not this control, so
                        // traversal starts from whatever actually holds focus.
                        UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                        if (keyboardFocus != null)
                        {
                            keyboardFocus.MoveFocus(tRequest);
                        }

                        e.Handled = true;
                    }
                    break;
                case Key.Right:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// On mouse wheel event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The arguments of the event.</param>
        private void CntNumber_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A delta of zero counts as a decrement. Each wheel event is one step, whatever its
            // magnitude.
            if (e.Delta > 0) { IncrementValue(); } else { DecrementValue(); }

            e.Handled = true;
        }

        /// <summary>
        /// When user select the user control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The arguments of the event.</param>
        private void CntNumber_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (null != this.TxtValue) { this.TxtValue.SelectAll(); }
        }

        /// <summary>
        /// When mouse is pressed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The arguments of the event.</param>
        private void CntNumber_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Positions are taken relative to the main window, in both this handler and the move
            // handler, so start, previous and current points share one coordinate space.
            StartPos = System.Windows.Input.Mouse.GetPosition(System.Windows.Application.Current.MainWindow);
            Window MainWin = WinParent;
            // Detaching before attaching keeps repeated presses from stacking duplicate handlers.
            // Removing a handler that is not attached does nothing. The handlers go on the window
            // so a drag keeps working after the pointer leaves the control.
            MainWin.PreviewMouseUp -= MainWindow_PreviewMouseUp;
            MainWin.PreviewMouseUp += MainWindow_PreviewMouseUp;
            MainWin.PreviewMouseMove -= MainWindow_PreviewMouseMove;
            MainWin.PreviewMouseMove += MainWindow_PreviewMouseMove;

            // The event is not marked handled, so a press on a spin button or the text box still
            // reaches it and also starts a drag.
            this.Cursor = System.Windows.Input.Cursors.None;
        }

        /// <summary>
        /// When mouse mouse is moved.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The arguments of the event.</param>
        private void MainWindow_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            System.Windows.Point PosActual = System.Windows.Input.Mouse.GetPosition(System.Windows.Application.Current.MainWindow);

            // (0,0) means no previous sample, so the first move only records the position. A
            // sample landing exactly on the window origin is treated the same way.
            if (OldPos == new Point(0, 0))
            {
                OldPos = PosActual;
                return;
            }

            double delta = 0;
            // The axis follows the larger total displacement since the press, while the step is
            // the last move only. Start (100,100), old (130,105), now (135,104): |35| > |4| gives
            // horizontal, and delta = 130 - 135 = -5. Moving right or down gives negative deltas;
            // moving left or up gives positive ones.
            if (Math.Abs(PosActual.X - StartPos.X) > Math.Abs(PosActual.Y - StartPos.Y))
            { delta = OldPos.X - PosActual.X; }
            else
            { delta = OldPos.Y - PosActual.Y; }

            OldPos = PosActual;

            ChangeValue(delta);

            e.Handled = true;
        }

        /// <summary>
        /// When mouse is released.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The arguments of the event.</param>
        private void MainWindow_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            Window MainWin = WinParent;
            MainWin.PreviewMouseUp -= MainWindow_PreviewMouseUp;
            MainWin.PreviewMouseMove -= MainWindow_PreviewMouseMove;

            if (null != this.TxtValue) { this.TxtValue.SelectAll(); }

            this.Cursor = null;
            // Resetting the marker makes the next drag start from a fresh first sample instead of
            // jumping from this drag's last point.
            OldPos = new Point(0, 0);
        }

        /// <summary>
        /// When down button is clicked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The arguments of the event.</param>
        void BttDown_Click(object sender, RoutedEventArgs e)
        {
            DecrementValue();
            if (null != TxtValue) { TxtValue.SelectAll(); }
        }

        /// <summary>
        /// When up button is clicked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The arguments of the event.</param>
        void BttUp_Click(object sender, RoutedEventArgs e)
        {
            IncrementValue();
            if (null != TxtValue) { TxtValue.SelectAll(); }
        }


        #endregion
    }
}
