namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// Implementação básica de qualquer serviço
	/// </summary>
	public interface IService
	{
		/// <summary>
		/// Nome do Serviço para configuração
		/// </summary>
		string Name { get; }
		
		/// <summary>
		/// Propriedade pai do CursorsManager
		/// </summary>
		CursorsManagerBase Parent {get; set;}
		
		/// <summary>
		/// Método inicial do serviço
		/// </summary>
		void Start();

		/// <summary>
		/// Método para finalizar todo o serviço
		/// </summary>
		void Stop();
	}
}
