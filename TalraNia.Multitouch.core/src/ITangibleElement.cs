using System.Windows;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// Representa um elemento que define um um TangibleAvatar
	/// </summary>
	public interface ITangibleElement
	{
		/// <summary>
		/// Obtém o TangibleAvatar deste elemento
		/// </summary>
		TangibleAvatar Tangible { get; }
		
	}
}
