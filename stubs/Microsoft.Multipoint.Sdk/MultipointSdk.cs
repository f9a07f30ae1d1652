// Stand-in for the Microsoft MultiPoint Mouse SDK, a device SDK that no package registry serves,
// written from this project's only caller, TalraNia.Multitouch.WPF.InputMultiMouse, with the
// members it calls. It knows no devices: Register does nothing, the device events are never
// raised and no MultipointMouseEventArgs is ever made, so multi-mouse input stays silent.
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Microsoft.Multipoint.Sdk
{
    public class MultipointSdk
    {
        public static MultipointSdk Instance { get; } = new MultipointSdk();

        public event System.EventHandler<DeviceNotifyEventArgs> DeviceArrivalEvent { add { } remove { } }
        public event System.EventHandler<DeviceNotifyEventArgs> DeviceRemoveCompleteEvent { add { } remove { } }

        public void Register(Window window) { }
        public void Dispose() { }
    }

    public class DeviceNotifyEventArgs : System.EventArgs
    {
        public DeviceInfo DeviceInfo { get; }
    }

    public class DeviceInfo
    {
        public int Id { get; }
        public DeviceVisual DeviceVisual { get; }
    }

    public class DeviceVisual
    {
        public Point Position { get; }
        public MultipointMouseButtonState LeftButton { get; }
        public ImageSource CursorImage { get; set; }
    }

    public enum MultipointMouseButtonState { Pressed = 1 }

    public class MultipointMouseEventArgs : InputEventArgs
    {
        private MultipointMouseEventArgs() : base(null, 0) { }

        public Interop.RawMouseButtons Buttons { get; }
        public DeviceInfo DeviceInfo { get; }
    }
}

namespace Microsoft.Multipoint.Sdk.Interop
{
    public enum RawMouseButtons { Left = 1, Right = 2 }
}
