using System.ComponentModel;
using System.Windows;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// A tangible shown by an avatar: it is hit where its avatar is, and tells when the avatar's
	/// element is loaded or unloaded.
	/// </summary>
	public class TangibleAvatar : TangibleBase
	{
		public TangibleAvatar(AvatarBase avatar)
		{
			Avatar = avatar;
		}

		public event TangibleLoadEvent OnLoad;
		public event TangibleUnloadEvent OnUnload;

		AvatarBase _Avatar;
		public AvatarBase Avatar
		{
			get { return _Avatar; }
			set
			{
				if (_Avatar != null) _Avatar.PropertyChanged -= Avatar_PropertyChanged;
				_Avatar = value;
				if (_Avatar != null)
				{
					_Avatar.Parent = this;
					_Avatar.PropertyChanged += Avatar_PropertyChanged;
				}
			}
		}

		public bool IsLoad
		{
			get { return Avatar != null && Avatar.IsLoad; }
		}

		void Avatar_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != "IsLoad") return;
			if (IsLoad)
			{
				if (OnLoad != null) OnLoad(this);
			}
			else if (OnUnload != null) OnUnload(this);
		}

		public override TangibleBase HitTest(Point point, bool ignoreUntouchable = false)
		{
			TangibleBase hit = base.HitTest(point, ignoreUntouchable);
			if (hit != null) return hit;
			if (Avatar != null && Avatar.HitTest(point)) return this;
			return null;
		}
	}
}
