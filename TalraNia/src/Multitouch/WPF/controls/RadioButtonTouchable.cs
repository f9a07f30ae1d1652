using System.Windows.Controls;
using System.Windows;
using TalraNia.Multitouch.core;
namespace TalraNia.Multitouch.WPF.controls
{
    /// <summary>
    /// RadioButton ITouchable
    /// </summary>
    public class RadioButtonTouchable : RadioButton, ITouchable, ITouchableEvents
    {
        /// <summary>
        /// Event raised when currsor tap in this component
        /// </summary>
        public event TouchableReleaseHandler CursorTap;
        /// <summary>
        /// Event raised when currsor press on this component
        /// </summary>
        public event TouchableReleaseHandler CursorPress;
        /// <summary>
        /// Event raised when currsor release on this component
        /// </summary>
        public event TouchableReleaseHandler CursorRelease;
        /// <summary>
        /// Cursor Tap
        /// </summary>
        /// <param name="tp"></param>
        /// <param name="source"></param>
        public void OnTap(TangiblePoint tp, ITangibleElement source)
        {
            // Disabled or collapsed radio buttons ignore touch, so group selection cannot change.
            if (this.IsEnabled == false || this.Visibility == Visibility.Collapsed)
            { return; }
            // OnClick checks this button and unchecks its group before the tap handlers run.
            this.OnClick();
            if (CursorTap != null)
            {
                CursorTap(tp, this, source);
            }
        }
        /// <summary>
        /// Cursor Press
        /// </summary>
        /// <param name="tp"></param>
        /// <param name="source"></param>
        public void OnPress(TangiblePoint tp, ITangibleElement source)
        {
            if (this.IsEnabled == false || this.Visibility == Visibility.Collapsed)
            { return; }
            // Set on every touch press, with no mouse-sensitivity switch as in ButtonTouchable.
            this.IsPressed = true;
            if (CursorPress != null)
            {
                CursorPress(tp, this, source);
            }
        }
        /// <summary>
        /// Cursor Release
        /// </summary>
        /// <param name="tp"></param>
        /// <param name="hitTouchable"></param>
        /// <param name="source"></param>
        public void OnRelease(TangiblePoint tp, ITouchable hitTouchable, ITangibleElement source)
        {
            if (this.IsEnabled == false || this.Visibility == Visibility.Collapsed)
            { return; }
            // Cleared even when the cursor is released over another element.
            this.IsPressed = false;
            if (CursorRelease != null)
            {
                CursorRelease(tp, hitTouchable, source);
            }
        }
    }
}
