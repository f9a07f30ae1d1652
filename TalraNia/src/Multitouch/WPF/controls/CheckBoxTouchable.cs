using System.Windows.Controls;
using System.Windows;
using TalraNia.Multitouch.core;
namespace TalraNia.Multitouch.WPF.controls
{
    /// <summary>
    /// CheckBox ITouchable
    /// </summary>
    public class CheckBoxTouchable : CheckBox, ITouchable, ITouchableEvents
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
            // Disabled or collapsed check boxes ignore touch, so the checked state cannot change.
            if (this.IsEnabled == false || this.Visibility == Visibility.Collapsed)
            { return; }
            // OnClick toggles the check state before the tap handlers run, so they see the new
            // value.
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
            // IsPressed is set on every touch press, whatever the mouse setting, unlike
            // ButtonTouchable.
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
            // Cleared even when the release lands outside the control; hitTouchable tells handlers
            // what was under the cursor.
            this.IsPressed = false;
            if (CursorRelease != null)
            {
                CursorRelease(tp, hitTouchable, source);
            }
        }
    }
}
