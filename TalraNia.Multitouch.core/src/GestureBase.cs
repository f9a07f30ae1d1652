using System.ComponentModel;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// Base of the gestures a tangible holds (TangibleBase.AddGesture). The tangible hands every
	/// gesture event to FiredEvent while IsEnabled, and asks OnUpdateCursorsPreview before each
	/// update of its cursors.
	/// </summary>
	public abstract class GestureBase : IGestureBase, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string name)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		bool _IsEnabled = true;
		public virtual bool IsEnabled
		{
			get { return _IsEnabled; }
			set
			{
				_IsEnabled = value;
				NotifyPropertyChanged("IsEnabled");
			}
		}

		/// <summary>
		/// Tangible that holds the gesture; set by AddGesture before OnAdd, cleared by RemoveGesture
		/// after OnRemove.
		/// </summary>
		public virtual TangibleBase Parent { get; set; }

		public virtual void OnAdd()
		{
		}

		public virtual void OnRemove()
		{
		}

		/// <summary>
		/// False drops the coming update of the cursors.
		/// </summary>
		public virtual bool OnUpdateCursorsPreview()
		{
			return true;
		}

		public virtual void FiredEvent(EventGestureBase e)
		{
		}
	}
}
