using System;
namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// Permite a visualizacao de uma preview da célula
	/// </summary>
	public interface ICellPreview
	{
		/// <summary>
		/// The callback lets the caller continue once the preview has finished showing or hiding.
		/// </summary>
		void ShowPreview(Action callback);
		void HidePreview(Action callback);
	}
}
