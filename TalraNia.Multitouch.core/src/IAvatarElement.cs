using System.Windows;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// Representa um elemento que pode se tornar Avatar. 
	/// Esta interface é utilizada pela classe TangibleDispatcher e a BundleWPF
	/// para criar uma representação deste objeto no tangível.
	/// </summary>
	public interface IAvatarElement
	{
		/// <summary>
		/// Obtém o avatar deste elemento
		/// </summary>
		AvatarBase Avatar { get; }
		
		/// <summary>
		/// Obtém o tamanho original deste elemento
		/// </summary>
		Size SizeOriginal { get; }
		
	}
}
