// Stand-in for the transition effects of the Blend SDK (assembly Microsoft.Expression.Effects),
// which no package registry serves, written from this project's only caller, TalraNia.util.MediaShow,
// with the members it calls. FadeTransitionEffect is a ShaderEffect whose pixel shader (ps_2_0,
// the compiled tokens below) draws Progress * Input + (1 - Progress) * OldImage: Input is the visual
// under the effect, OldImage the brush on sampler 1. MediaShow animates Progress from 1 to 0 with
// the shown drawing as Input and the next one as OldImage, so the old drawing fades into the new.
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Microsoft.Expression.Media.Effects
{
    public abstract class TransitionEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty =
            RegisterPixelShaderSamplerProperty("Input", typeof(TransitionEffect), 0);

        public static readonly DependencyProperty OldImageProperty =
            RegisterPixelShaderSamplerProperty("OldImage", typeof(TransitionEffect), 1);

        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(double), typeof(TransitionEffect), new UIPropertyMetadata(0.0, PixelShaderConstantCallback(0)));

        public Brush OldImage
        {
            get { return (Brush)GetValue(OldImageProperty); }
            set { SetValue(OldImageProperty, value); }
        }
    }

    public class FadeTransitionEffect : TransitionEffect
    {
        // ps_2_0: dcl t0.xy; dcl_2d s0; dcl_2d s1; texld r0, t0, s0; texld r1, t0, s1;
        // lrp r2, c0.x, r0, r1; mov oC0, r2; end. Little-endian 32-bit tokens.
        static readonly uint[] Shader =
        {
            0xFFFF0200,
            0x0200001F, 0x80000000, 0xB0030000,
            0x0200001F, 0x90000000, 0xA00F0800,
            0x0200001F, 0x90000000, 0xA00F0801,
            0x03000042, 0x800F0000, 0xB0E40000, 0xA0E40800,
            0x03000042, 0x800F0001, 0xB0E40000, 0xA0E40801,
            0x04000012, 0x800F0002, 0xA0000000, 0x80E40000, 0x80E40001,
            0x02000001, 0x800F0800, 0x80E40002,
            0x0000FFFF,
        };

        public FadeTransitionEffect()
        {
            byte[] bytes = new byte[Shader.Length * 4];
            Buffer.BlockCopy(Shader, 0, bytes, 0, bytes.Length);
            PixelShader = new PixelShader();
            PixelShader.SetStreamSource(new MemoryStream(bytes));
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(OldImageProperty);
            UpdateShaderValue(ProgressProperty);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new FadeTransitionEffect();
        }
    }
}
