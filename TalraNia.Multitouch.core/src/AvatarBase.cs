using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// The visual side of a tangible or of a grid part: a subclass puts its element on screen
	/// (OnSetPositionOfVisualElement) and reads it back (OnGetPositionOfVisualElement).
	/// Position is the element's center in the space of its parent visual: callers change
	/// Position (or its Matrix) and then call UpdatePosition to apply it. A subclass that moves its
	/// element itself sets InvalidatePosition, and Position is read back from the element on the
	/// next access.
	/// </summary>
	public abstract class AvatarBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string name)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// Raised by UpdatePosition once the position is applied.
		/// </summary>
		public event Action<AvatarBase> OnChangePosition;

		public virtual event Action<AvatarBase> OnChangeVisibility;

		protected Position _Position = new Position();
		protected bool _IsLoad;

		/// <summary>
		/// Tangible (or grid) that the avatar belongs to; its Manager gives the visual root.
		/// </summary>
		public virtual TangibleBase Parent { get; set; }

		public bool InvalidatePosition { get; set; }

		public Position Position
		{
			get
			{
				if (InvalidatePosition)
				{
					InvalidatePosition = false;
					OnGetPositionOfVisualElement();
				}
				return _Position;
			}
			set
			{
				_Position = value;
				UpdatePosition();
			}
		}

		public void UpdatePosition()
		{
			OnSetPositionOfVisualElement(_Position);
			if (OnChangePosition != null) OnChangePosition(this);
		}

		protected virtual void OnSetPositionOfVisualElement(Position newPos)
		{
		}

		protected virtual void OnGetPositionOfVisualElement()
		{
		}

		/// <summary>
		/// Set by the subclass when its element is loaded or unloaded; TangibleAvatar turns the
		/// change into OnLoad / OnUnload.
		/// </summary>
		public bool IsLoad
		{
			get { return _IsLoad; }
			set
			{
				_IsLoad = value;
				NotifyPropertyChanged("IsLoad");
			}
		}

		/// <summary>
		/// True once the element has been added to its visual parent (Create).
		/// </summary>
		public bool IsCreate { get; set; }

		Size _Size = Size.Empty;
		public virtual Size Size
		{
			get { return _Size; }
			set { _Size = value; }
		}

		public virtual Size SizeOriginal
		{
			get { return Size; }
		}

		public virtual int Depth { get; set; }

		bool _IsVisible = true;
		public virtual bool IsVisible
		{
			get { return _IsVisible; }
			set
			{
				_IsVisible = value;
				if (OnChangeVisibility != null) OnChangeVisibility(this);
			}
		}

		/// <summary>
		/// False keeps the avatar hidden whatever IsVisible asks.
		/// </summary>
		public virtual bool IsDisplayable { get; set; } = true;

		public virtual Rect Crop { get; set; }

		public virtual AvatarBase Create()
		{
			IsCreate = true;
			return this;
		}

		public virtual void Destroy()
		{
			IsCreate = false;
		}

		/// <summary>
		/// A copy of the avatar; null when the avatar cannot be copied.
		/// </summary>
		public virtual AvatarBase Clone()
		{
			return null;
		}

		/// <summary>
		/// A second avatar showing the same content (a grid's mirrored cells); null when the
		/// avatar cannot be mirrored.
		/// </summary>
		public virtual AvatarBase CloneMirror()
		{
			return null;
		}

		public virtual bool HitTest(Point point)
		{
			return false;
		}

		public virtual bool HitTest(AvatarBase avatar)
		{
			return false;
		}

		public virtual Matrix TransformFromThisParentToOther(AvatarBase to)
		{
			return Matrix.Identity;
		}

		public virtual Matrix TransformFromOtherParentToThis(AvatarBase from)
		{
			return Matrix.Identity;
		}

		public virtual Matrix TransformFromThisToOther(AvatarBase to)
		{
			return Matrix.Identity;
		}

		public virtual Matrix TransformFromOtherToThis(AvatarBase from)
		{
			return Matrix.Identity;
		}

		public virtual Matrix TransformFromThisParentToRoot()
		{
			return Matrix.Identity;
		}
	}
}
