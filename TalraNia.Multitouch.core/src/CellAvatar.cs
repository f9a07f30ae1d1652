using System.Windows;
using System.Windows.Media;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// A grid cell that shows an avatar. PositionInit places the avatar's top-left corner inside
	/// the cell (location, scale, rotation); Update puts the avatar on screen through the cell's
	/// matrix. The avatar's Parent is the grid that holds the cell.
	/// </summary>
	public class CellAvatar : ICell
	{
		public CellAvatar()
		{
		}

		public CellAvatar(AvatarBase avatar)
		{
			Avatar = avatar;
		}

		AvatarBase _Avatar;
		public AvatarBase Avatar
		{
			get { return _Avatar; }
			set
			{
				_Avatar = value;
				if (_Avatar != null) _Avatar.Parent = ParentGrid;
			}
		}

		TangibleGrid _ParentGrid;
		public TangibleGrid ParentGrid
		{
			get { return _ParentGrid; }
			set
			{
				_ParentGrid = value;
				if (Avatar != null) Avatar.Parent = value;
			}
		}

		public int PositionCol { get; set; }
		public int PositionRow { get; set; }
		public bool VisibilityTemp { get; set; }

		public Position PositionInit { get; set; } = Position.GetIdentity();

		public virtual Size Size
		{
			get { return Avatar == null ? Size.Empty : Avatar.Size; }
			set { if (Avatar != null) Avatar.Size = value; }
		}

		public int Depth
		{
			get { return Avatar == null ? 0 : Avatar.Depth; }
			set { if (Avatar != null) Avatar.Depth = value; }
		}

		bool _Visibility;
		public bool Visibility
		{
			get { return _Visibility; }
			set
			{
				_Visibility = value;
				if (Avatar != null && Avatar.IsVisible != value) Avatar.IsVisible = value;
			}
		}

		/// <summary>
		/// matrix maps the cell's top-left based space to the screen; the avatar's position is its
		/// center.
		/// </summary>
		public void Update(Matrix matrix)
		{
			if (Avatar == null) return;
			Avatar.Create();
			Size size = Avatar.Size;
			Matrix mx = new Matrix();
			if (!size.IsEmpty) mx.Translate(size.Width / 2, size.Height / 2);
			Avatar.Position.Matrix = mx * PositionInit.Matrix * matrix;
			Avatar.UpdatePosition();
		}

		public virtual ICell CreateMirror()
		{
			AvatarBase mirror = Avatar == null ? null : Avatar.CloneMirror();
			if (mirror == null) return null;
			return new CellAvatar(mirror) { PositionInit = PositionInit.GetDuplicate() };
		}

		public virtual void Destroy()
		{
			if (Avatar != null) Avatar.Destroy();
		}
	}
}
