/*
 * Contract for visuals whose avatar position can be read and set, plus a parameterless
 * change-notification delegate.
 */
using TalraNia.Multitouch.core;

namespace TalraNia.Multitouch.WPF
{
    public delegate void AvatarChangeTransformEvent();

    public interface IVisualTransformable 
    {

        Position AvatarTransform
        {
            get;
            set;
        }
    }
}
