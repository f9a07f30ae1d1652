/*
 * Contracts for controls that react when a tangible point taps, presses or releases on them, and
 * for controls that expose those three actions as events. The release handler also receives the
 * touchable that was hit and the element the point came from.
 */
using TalraNia.Multitouch.core;

namespace TalraNia.Multitouch.WPF.controls
{

    public delegate void TouchableReleaseHandler(TangiblePoint tp, ITouchable touchable, ITangibleElement source);

    public interface ITouchable
    {
        void OnTap(TangiblePoint tp, ITangibleElement source);
        void OnPress(TangiblePoint tp, ITangibleElement source);
        void OnRelease( TangiblePoint tp,ITouchable hitTouchable, ITangibleElement source);
    }

    public interface ITouchableEvents
    {
        event TouchableReleaseHandler CursorTap;
        event TouchableReleaseHandler CursorPress;
        event TouchableReleaseHandler CursorRelease;
    }

}
