/*
 * Adds an overridable, settable IsVisible flag to Manipolable3DModel.
 */
using System;
using System.Windows.Media.Media3D;

namespace TalraNia
{
    public class Primitive3D : Manipolable3DModel
    {
        public virtual Boolean IsVisible { get; set; }
    }
}
