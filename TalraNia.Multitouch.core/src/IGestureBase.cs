using System.Windows;
using TalraNia.util;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// Interface base para os gestos do multitouch
	/// </summary>
	public interface IGestureBase
	{
		
		/// <summary>
		/// Habilita/Desabilita o gesto e seus filhos
		/// </summary>
		bool IsEnabled {get; set;}
		
		/// <summary>
		/// Elemento pai do gesto (pode ser nulo)
		/// </summary>
		TangibleBase Parent { get; set; }
		
		/// <summary>
		/// Sinalizado na adicição do gesto
		/// </summary>
		void OnAdd();

		/// <summary>
		/// Sinalizado na remoção do gesto
		/// </summary>
		void OnRemove();

		/// <summary>
		/// Sinalizo quando há uma atualização de TangiblePoints
		/// </summary>
		bool OnUpdateCursorsPreview();
		
		/// <summary>
		/// Sinaliza envio do evento Start ou Update ou End
		/// </summary>
		/// <param name="e"></param>
		void FiredEvent(EventGestureBase e);

	}
}
