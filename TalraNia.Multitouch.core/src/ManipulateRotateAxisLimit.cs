/*
 * Constrains an avatar's rotation to turn only about DirectionLimit. Each pass keeps the current
 * rotation's angle and swaps its axis for DirectionLimit, scaled by the axis's largest component.
 * Placed after other children in a ManipolateGroup, it restricts the rotation they produced.
 */
using System;
using System.Windows.Media.Media3D;

namespace TalraNia.Multitouch.core
{
   /// <summary>
   /// This manipolate is for limit the rotation of an avatar 
   /// </summary>
   public class ManipulateRotateAxisLimit : ManipolateBase
      {
      public Vector3D DirectionLimit = new Vector3D(1, 0, 0);
      /// <summary>
      /// Always reads stable, so this limiter never keeps a group unstable.
      /// </summary>
      public override bool IsStable
      {
         get
         {
            return true;
         }
      }

      protected override Position3D OnElaboratePosition(Position3D current)
      {
         var angle = current.Rotation.Angle;
         var axe = current.Rotation.Axis;
         var referenceFront = new Vector3D(0, 0, 1);

         Double absX = Math.Abs(axe.X);
         Double absY = Math.Abs(axe.Y);
         Double absZ = Math.Abs(axe.Z);
         // Scaling by the dominant component keeps its sign: limit (1,0,0) with axis
         // (-0.9,0.1,0.3) gives (-0.9,0,0), the same angle about the reversed axis. On a tie no
         // branch runs and (0,0,1) stays.
         if (absZ > absY && absZ > absX)
         {
            referenceFront.X = DirectionLimit.X * (axe.Z / DirectionLimit.Z);
            referenceFront.Y = DirectionLimit.Y * (axe.Z / DirectionLimit.Z);
            referenceFront.Z = DirectionLimit.Z * (axe.Z / DirectionLimit.Z);
         }
         else if (absY > absZ && absY > absX)
         {
            referenceFront.X = DirectionLimit.X * (axe.Y / DirectionLimit.Y);
            referenceFront.Z = DirectionLimit.Z * (axe.Y / DirectionLimit.Y);
            referenceFront.Y = DirectionLimit.Y * (axe.Y / DirectionLimit.Y);
         }
         else if (absX > absZ && absX > absY)
         {
            referenceFront.Y = DirectionLimit.Y * (axe.X / DirectionLimit.X);
            referenceFront.Z = DirectionLimit.Z * (axe.X / DirectionLimit.X);
            referenceFront.X = DirectionLimit.X * (axe.X / DirectionLimit.X);
         }
         // A zero DirectionLimit component in the chosen branch divides to infinity, as with limit
         // (1,0,0) and a Y-dominant axis; DirectionLimit itself is then used.
         if (!(Double.IsInfinity(referenceFront.X) || Double.IsInfinity(referenceFront.Y) || Double.IsInfinity(referenceFront.Z)))
            current.Rotation = new Quaternion(referenceFront, angle);
         else
            current.Rotation = new Quaternion(DirectionLimit, angle);
         return base.OnElaboratePosition(current);
      }

      }
}
