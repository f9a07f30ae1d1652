using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media.Media3D;
using System;

namespace TalraNia.Multitouch.core
  {

   /// <summary>
   /// Class base for all manipolators
   /// </summary>
   public abstract class ManipolateBase
      {
      private Boolean _IsStable = true;

      /// <summary>
      /// occurs when the transformation value of the object is IsStable (No Movement)
      /// </summary>
      public event Action<Boolean,Boolean> OnChangeIsStable;

      /// <summary>
      /// Gets a value indicating whether this instance is stable.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this instance is stable; otherwise, <c>false</c>.
      /// </value>
      public virtual Boolean IsStable
         {
         get { return this._IsStable; }
         protected set
            {
            // The event fires after the field is updated, with (old, new), so handlers reading
            // IsStable during the event see the new value.
            var o = this._IsStable;
            this._IsStable = value;
            if (o != value && OnChangeIsStable != null)
               {
               OnChangeIsStable(o, value);
            }
         }
      }

      /// <summary>
      /// Enabled Property for change the behavior of the manipulator has vehicalizado (OnElaboratePosition is used)
      /// </summary>
      Boolean _IsEnabled = true;
      public virtual Boolean IsEnabled
      {
      get { return this._IsEnabled; }
      set{
         // OnChangeIsEnabled runs on every assignment, even when the value does not change.
         var o = _IsEnabled;
         this._IsEnabled = value;
         OnChangeIsEnabled(o);
      }
      }

      /// <summary>
      /// Virtual Fuction called when the enabled value has changed 
      /// </summary>
      /// <param name="oldValue">The old value.</param>
      protected virtual void OnChangeIsEnabled(Boolean oldValue)
      {
         
      }

      /// <summary>
      /// Virtual function called for set of Manipulator Avatar3D has in visual
      /// </summary>
      /// <param name="parent">The parent.</param>
      internal virtual void OnSetInAvatarVisual3D(Avatar3D parent)
      {
         
      }
      /// <summary>
      /// Function rememberd for calculates new position
      /// </summary>
      /// <param name="current"></param>
      /// <returns></returns>
         public virtual Position3D ElaboratePosition(Position3D current)
         {
            // A disabled manipulator returns the position unchanged and does not touch IsStable.
            if (IsEnabled)
               {
               var posToReturn = OnElaboratePosition(current);
               return posToReturn;
            }
            return current;
         }

      /// <summary>
      /// Virtual Function invoked for calculate new Position3D object. This function is invoked after the movements of user and children.
      /// </summary>
      /// <param name="current"></param>
      /// <returns></returns>
         protected virtual Position3D OnElaboratePosition(Position3D current)
         {
         return current;
         }
      }

   /// <summary>
   /// Combine multipls manipolators in one
   /// </summary>
   public class ManipolateGroup : ManipolateBase
      {
      /// <summary>
      /// All Manipolators
      /// </summary>
      public ObservableCollection<ManipolateBase> Children;
      
      /// <summary>
      /// Initializes a new instance of the <see cref="ManipolateGroup"/> class.
      /// </summary>
      public ManipolateGroup()
         {
         Children = new ObservableCollection<ManipolateBase>();
         Children.CollectionChanged += Children_CollectionChanged;
      }

      
      /// <summary>
      /// Childrens the collection changed.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
      void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         switch (e.Action)
            {
         case NotifyCollectionChangedAction.Add:
            // Only Add and Remove are handled. Replace and Reset leave handlers attached or
            // missing on the affected children.
            foreach (ManipolateBase item in e.NewItems)
               {
               item.OnChangeIsStable += manipolate_OnChangeIsStable;
            }
            break;
         case NotifyCollectionChangedAction.Remove:
            foreach (ManipolateBase item in e.OldItems)
               {
               item.OnChangeIsStable -= manipolate_OnChangeIsStable;
            }
            break;
            }
      }

      /// <summary>
      /// Manipolate on changeIsStable.
      /// </summary>
      /// <param name="oldValue">if set to <c>true</c> [old value].</param>
      /// <param name="newValue">if set to <c>true</c> [new value].</param>
      void manipolate_OnChangeIsStable(Boolean oldValue, Boolean newValue)
      {
         //a any movement start all become unstable 
         if (!newValue)
            IsStable = false;
         else
            IsStable = GetIsStableChildren();
      }

      /// <summary>
      /// Gets a value indicating whether this instance is stable children.
      /// </summary>
      /// <returns>
      /// 	<c>true</c> if this instance is stable children; otherwise, <c>false</c>.
      /// </returns>
         Boolean GetIsStableChildren()
         {
         foreach (var item in Children)
            {
            if (!item.IsStable) return false;
            }
         return true;
      }
      
      /// <summary>
      /// On the user set value
      /// </summary>
      /// <param name="parent">The parent.</param>
      internal override void OnSetInAvatarVisual3D(Avatar3D parent)
      {
         base.OnSetInAvatarVisual3D(parent);
         foreach (ManipolateBase item in Children)
            {
            item.OnSetInAvatarVisual3D(parent);
         }
      }

      /// <summary>
      /// On elaborate Position 3D
      /// </summary>
      /// <param name="current"></param>
      /// <returns></returns>
         protected override Position3D OnElaboratePosition(Position3D current)
         {
         Boolean allStable = true;
         // Children run in collection order, each receiving the previous one's output, so order
         // changes the result. Disabled children do not count toward stability here.
         foreach (var item in Children)
            {
            current = item.ElaboratePosition(current);
            if (item.IsEnabled && !item.IsStable)
               allStable = false;
         }
         IsStable = allStable;

         return base.OnElaboratePosition(current);
      }
      }

   /// <summary>
   /// Manipulat Rotation from drag 
   /// </summary>
   public class ManipulateRotateFromDrag : ManipolateBase
      {
      Avatar3D Avatar;
      Point? PointOld;
      Point PointCurrent;
      private RotateTransform3D pool_rt3d ;
      private QuaternionRotation3D pool_qr3d ;
      Boolean InvalidatePoint;

      public override bool IsEnabled
         {
         set
            {
            base.IsEnabled = value;
            // Dropping PointOld makes the next drag start fresh instead of jumping from the last
            // point.
            if (!value){
               PointOld = null;
               IsStable = true;
            }
         }
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="ManipulateRotateFromDrag"/> class.
      /// </summary>
      public ManipulateRotateFromDrag()
      {
         pool_qr3d = new QuaternionRotation3D();
         pool_rt3d  = new RotateTransform3D(pool_qr3d);
      }

      /// <summary>
      /// Sets the value before rapresentation
      /// </summary>
      /// <param name="avatar">the avatar.</param>
      internal override void OnSetInAvatarVisual3D(Avatar3D avatar)
      {
         base.OnSetInAvatarVisual3D(avatar);
         Avatar = avatar;
      }

      /// <summary>
      /// On elaborate Position 3D
      /// </summary>
      /// <param name="current"></param>
      /// <returns></returns>
      protected override Position3D OnElaboratePosition(Position3D current)
         {
         //There is pending
         if (PointOld.HasValue && IsEnabled && Avatar.IsVisible && InvalidatePoint)
            {
            var vectorCurrent = GetVector3DInSphere(PointCurrent);
            var vectorOld = GetVector3DInSphere(PointOld.Value);
            // The axis is turned into object space by the inverse of the tangible rotation, so the
            // drag follows the screen.
            var rotationAxis = Vector3D.CrossProduct(vectorCurrent, vectorOld);
            var angle = Vector3D.AngleBetween(vectorCurrent, vectorOld);
            
            var q = Avatar.Position3DFromTangible.Rotation;
            q.Invert();
            pool_qr3d.Quaternion = q;
            rotationAxis = pool_rt3d.Transform(rotationAxis);

            // When the two sphere points are parallel the cross product is zero. Z is used as a
            // placeholder axis, and the angle is 0 anyway.
            if (rotationAxis == new Vector3D(0, 0, 0))
               rotationAxis = new Vector3D(0, 0, 1);

            current.Rotation = new Quaternion(rotationAxis, -angle) * current.Rotation;
            InvalidatePoint = false;
         }
      return base.OnElaboratePosition(current);
      }
      
      /// <summary>
      /// Update the hit point input
      /// </summary>
      /// <param name="point">The point.</param>
      public void UpdateHitPoint(Point point)
         {
         // On the first point both old and current equal the point, so the first update gives no
         // rotation.
         if (!PointOld.HasValue)
            {
            PointOld = point;
         }
         else
            PointOld = PointCurrent;
         PointCurrent = point;
         IsStable = false;
         InvalidatePoint = true;
      }
      private Vector3D GetVector3DInSphere(Point p)
            {
         // The point is mapped onto a unit hemisphere (trackball). Points outside the radius
         // 1/Ammount get z = 0 and lie on the rim.
         var x = p.X * Ammount;
         var y = p.Y * Ammount;

         var t = 1 - x * x - y * y;
         var z = t > 0 ? Math.Sqrt(t) : 0;
            return new Vector3D(x, y, z);

         }

      public Double Ammount = 1;
      }

   /// <summary>
   /// Manipulate roataion applly some criteria hte user don't move avatar
   /// </summary>
   public class ManipulateRotateAttractor:ManipolateBase
      {
      public List<Quaternion> Attractors;

      /// <summary>
      /// How speed go to attractor
      /// </summary>
      public Double KSpeedToAttractor = 0.05;
      public ManipulateRotateAttractor()
            {
         Attractors = new List<Quaternion>();
         }

      /// <summary>
      /// Stocker before use
      /// </summary>
      /// <param name="parent">The parent.</param>
      internal override void OnSetInAvatarVisual3D(Avatar3D parent)
      {
         base.OnSetInAvatarVisual3D(parent);
      }

      /// <summary>
      /// On elaborate Position 3D
      /// </summary>
      /// <param name="current"></param>
      /// <returns></returns>
         protected override Position3D OnElaboratePosition(Position3D current)
         {
         // The closest attractor is picked again every frame, so the target can change while
         // easing.
         int indexNear = GetNearIndexAttractor(current.Rotation);
         Quaternion needed = GetRotationToAttractor(indexNear, current.Rotation);
         current.Rotation = current.Rotation * needed;
         return base.OnElaboratePosition(current);
      }
      /// <summary>
      /// Gets the index attractor near to the current rotation
      /// </summary>
      /// <param name="current">The current.</param>
      /// <returns></returns>
      public int GetNearIndexAttractor(Quaternion current)
         {
         // 380 is larger than any possible angle (at most 180), so the first attractor always
         // wins. An empty list returns -1.
         Double near = 380;
         Double diff = 0;
         int index = -1;

         for (int i = 0; i < Attractors.Count; i++)
            {
            var item = Attractors[i];
            item.Invert();
            var t = current ;

            // Closeness is measured only by where the Z axis ends up. Attractors that differ only
            // by a twist around Z look equally near.
            var nowPositive = Easy3D.RotateVector(new Vector3D(0, 0, 1), t * item);
            diff = Vector3D.AngleBetween(nowPositive, new Vector3D(0, 0, 1));

            diff = Math.Abs(Easy3D.NormalizeDegrees(diff));

            if (diff < near)
               {
               index = i;
               near = diff;
            }
         }
         return index;
      }

      /// <summary>
      /// Gets the quaternion rotation to attractor.
      /// </summary>
      /// <param name="indexAttractor">The index attractor.</param>
      /// <param name="current">The current.</param>
      /// <returns></returns>
         public Quaternion GetRotationToAttractor(int indexAttractor, Quaternion current)
         {
            //check for nodo index
            if (indexAttractor != -1)
               {
               //get the attractor
            var q2 = Attractors[indexAttractor];
            q2.Invert();

            var delta = q2 * current;
            var diffAngle = Easy3D.NormalizeDegrees(delta.Angle);
            var aDiffAngle = Math.Abs(diffAngle);
            // Within 2 degrees the manipulator counts as stable and applies nothing. Beyond that
            // it eases 5% of the gap per frame by default, so with a 40 degree gap the first step
            // is 2 degrees.
            if (aDiffAngle > 2)
               {
               IsStable = false;
               return new Quaternion(delta.Axis, -(diffAngle * KSpeedToAttractor));
            }
         }
         IsStable = true;
         return Quaternion.Identity;
         }
      }



}
