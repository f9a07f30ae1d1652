// Stand-in for the transition effects of the Blend SDK (assembly Microsoft.Expression.Effects),
// which no package registry serves, written from this project's only caller, TalraNia.util.MediaShow,
// with the members it calls. The real effects are pixel shaders run by the renderer; these are
// ShaderEffects without a pixel shader, so nothing is blended: Progress can be animated as
// MediaShow does, the old drawing stays until the animation completes, then the new one shows.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Microsoft.Expression.Media.Effects
{
    public abstract class TransitionEffect : ShaderEffect
    {
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(double), typeof(TransitionEffect), new PropertyMetadata(0.0));

        public Brush OldImage { get; set; }
    }

    public class FadeTransitionEffect : TransitionEffect
    {
        protected override Freezable CreateInstanceCore()
        {
            return new FadeTransitionEffect();
        }
    }
}
