using System.Windows.Controls;
using System.Windows;
using TalraNia.Multitouch.core;
namespace TalraNia.Multitouch.WPF.controls
{
    /// <summary>
    /// Button ITouchable
    /// </summary>
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Pressed", GroupName = "CommonStates")]
    public class ButtonTouchable : Button, ITouchable, ITouchableEvents
    {
        /// <summary>
        /// Mouse Cursor will hit this component
        /// </summary>
        public static bool MouseSensitive = true;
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
            // Disabled or collapsed buttons ignore touch entirely, so no events fire and no click
            // is raised.
            if (this.IsEnabled == false || this.Visibility == Visibility.Collapsed)
            { return; }
            if (CursorTap != null)
            {
                CursorTap(tp, this, source);
            }
            // When the mouse already reaches the button, WPF raises Click from its own input;
            // calling OnClick here as well would click twice.
            if (!MouseSensitive)
            {
                this.OnClick();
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
            if (CursorPress != null)
            {
                CursorPress(tp, this, source);
            }
            // The pressed visual is driven by touch only when mouse input is disabled, which keeps
            // the two inputs from fighting over IsPressed.
            if (!MouseSensitive)
            {
                this.IsPressed = true;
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
            if (CursorRelease != null)
            {
                CursorRelease(tp, hitTouchable, source);
            }
            // Mirrors OnPress, so IsPressed is only reset when touch set it.
            if (!MouseSensitive)
            {
                this.IsPressed = false;
            }
        }
    }
}
