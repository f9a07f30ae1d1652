namespace TalraNia.Multitouch.core.Physic2D
{
	/// <summary>
	/// Implementação base de um Joint
	/// </summary>
	public interface IJoint
	{
		float Softness {get; set;}

		/// <summary>
		/// True once the joint has broken.
		/// </summary>
		bool IsBreak {get;}
		
		
		
		BodyPhysic2D Body {get;}

		/// <summary>
		/// True between Create and Remove.
		/// </summary>
		bool IsCreate {get;}

		void Create();
		
		void Remove();
	}
}
