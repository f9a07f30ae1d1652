using System.Windows;
using System.Windows.Media;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// Implementação base das células de um grid
	/// </summary>
	public interface ICell
	{
		/// <summary>
		/// Atualiza o componente Avatar de acordo com as dimensões do Grid
		/// </summary>
		/// <param name="matrix"></param>
		void Update(Matrix matrix);
		
		/// <summary>
		/// Returns a new cell copying this one, used to show the same content elsewhere.
		/// </summary>
		ICell CreateMirror();
		
		void Destroy();
		
		/// <summary>
		/// Visible state of the cell; VisibilityTemp is a separate flag kept alongside it.
		/// </summary>
		bool Visibility {get; set;}
		
		/// <summary>
		/// Define ou obtém a célula pai
		/// </summary>
		TangibleGrid ParentGrid { get; set; }
		
		/// <summary>
		/// Define ou obtém a profundidade da célula
		/// </summary>
		int Depth { get; set; }
		
		/// <summary>
		/// Define ou obtém a posição inicial da célula (dentro do grid)
		/// </summary>
		Position PositionInit { get; set; }
		
		/// <summary>
		/// Adquize as proporções reais do elemento
		/// </summary>
		Size Size { get; set; }
		
		/// <summary>
		/// Coluna da célula
		/// </summary>
		int PositionCol { get; set; }
		
		/// <summary>
		/// Linha da célula
		/// </summary>
		int PositionRow { get; set; }
		
		/// <summary>
		/// A separate visibility flag that does not replace Visibility.
		/// </summary>
		bool VisibilityTemp { get; set; }
	}
}
