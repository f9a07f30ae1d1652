/*
 * Makes several avatars act as one: each setter the group overrides passes the value to every
 * non-null child, and a position update copies the group's matrix into each child's position.
 * Children added later take the group's Parent, its Size when one is set, and are created if the
 * group already is. Getters return the group's own value, except Size, which falls back to the
 * first child, and IsVisible, which asks the children.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// Several avatars shown as one, at the same position and size. Children may hold null entries
	/// (reserved slots); they are skipped. A child taken out of Children is destroyed.
	/// </summary>
	public class AvatarGroup : AvatarBase
	{
		public ObservableCollection<AvatarBase> Children { get; private set; }

		public AvatarGroup()
		{
			Children = new ObservableCollection<AvatarBase>();
			Children.CollectionChanged += Children_CollectionChanged;
		}

		void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
				foreach (AvatarBase a in e.OldItems)
					if (a != null) a.Destroy();
			if (e.NewItems == null) return;
			foreach (AvatarBase a in e.NewItems)
			{
				if (a == null) continue;
				a.Parent = Parent;
				// An empty group size is not pushed, so the child keeps its own size; Size then
				// reads the first non-null child's.
				if (!base.Size.IsEmpty) a.Size = base.Size;
				// Without this, a child added after Create would stay off screen until the group
				// is created again.
				if (IsCreate) a.Create();
			}
		}

		public override TangibleBase Parent
		{
			get { return base.Parent; }
			set
			{
				base.Parent = value;
				foreach (AvatarBase a in Children.Where(a => a != null)) a.Parent = value;
			}
		}

		protected override void OnSetPositionOfVisualElement(Position newPos)
		{
			foreach (AvatarBase a in Children.Where(a => a != null))
			{
				// Every child gets the same matrix, so all share the group's center;
				// OnChangePosition is raised by UpdatePosition only after this loop.
				a.Position.Matrix = newPos.Matrix;
				a.UpdatePosition();
			}
		}

		public override Size Size
		{
			get
			{
				if (!base.Size.IsEmpty) return base.Size;
				AvatarBase first = Children.FirstOrDefault(a => a != null);
				return first == null ? Size.Empty : first.Size;
			}
			set
			{
				base.Size = value;
				foreach (AvatarBase a in Children.Where(a => a != null)) a.Size = value;
			}
		}

		public override int Depth
		{
			get { return base.Depth; }
			set
			{
				base.Depth = value;
				foreach (AvatarBase a in Children.Where(a => a != null)) a.Depth = value;
			}
		}

		public override bool IsVisible
		{
			// An empty group, or one with only null entries, reads false even right after
			// IsVisible is set to true.
			get { return Children.Any(a => a != null && a.IsVisible); }
			set
			{
				foreach (AvatarBase a in Children.Where(a => a != null)) a.IsVisible = value;
				// The base setter runs last, so OnChangeVisibility is raised only after every
				// child has changed.
				base.IsVisible = value;
			}
		}

		public override bool IsDisplayable
		{
			get { return base.IsDisplayable; }
			set
			{
				base.IsDisplayable = value;
				foreach (AvatarBase a in Children.Where(a => a != null)) a.IsDisplayable = value;
			}
		}

		public override Rect Crop
		{
			get { return base.Crop; }
			set
			{
				base.Crop = value;
				foreach (AvatarBase a in Children.Where(a => a != null)) a.Crop = value;
			}
		}

		public override AvatarBase Create()
		{
			foreach (AvatarBase a in Children.Where(a => a != null)) a.Create();
			return base.Create();
		}

		public override void Destroy()
		{
			foreach (AvatarBase a in Children.Where(a => a != null)) a.Destroy();
			base.Destroy();
		}

		public override bool HitTest(Point point)
		{
			return Children.Any(a => a != null && a.HitTest(point));
		}
	}
}
