using System.Windows.Media.Media3D;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// Param para conectar com o CursorsMessageReceived
	/// </summary>
	public struct MessageParam
	{
		/// <summary>
		/// Identifies the message to the receiver, with Source holding its payload.
		/// </summary>
		public int Id;
		public object Source;
	}
}
