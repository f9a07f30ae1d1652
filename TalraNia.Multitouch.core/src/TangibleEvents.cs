/*
 * Declares delegate types for removing, adding and updating a cursor, and for loading and
 * unloading a TangibleAvatar.
 */
using System.Windows;
using System.Windows.Media.Media3D;

namespace TalraNia.Multitouch.core
{
	public delegate void RemoveCursorEvent(int idcursor);
	
	public delegate void AddCursorEvent(TangiblePoint tpoint, TangibleBase tangible);
	
	public delegate void UpdateCursorEvent(TangiblePoint tpoint);

	public delegate void TangibleLoadEvent(TangibleAvatar tangible);

	public delegate void TangibleUnloadEvent(TangibleAvatar tangible);
}
