using System;
using System.Linq;
using System.Windows;
using TalraNia.util;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// Tracks two points: the first follows the host avatar's position, the second follows the
	/// single touch cursor on this tangible.
	/// </summary>
	public class TangibleAngular : TangibleBase
	{
		private const double DegreesToRadian = Math.PI / 180.0;
		private const double RadianToDegrees = 180.0 / Math.PI;
				
		/// <summary>
		/// Ocorre na mundança de dois pontos
		/// </summary>
		public event Action Change;
		
		
		
		private Point _PointFirst;
		/// <summary>
		/// Primiro ponto angular
		/// </summary>
		public Point PointFirst
		{
			get { return _PointFirst; }
			set
			{
				_PointFirst = value;
				// Every assignment raises Change, even when the new point equals the old one.
				OnChange();
			}
		}
		
		private Point _PointSecond;
		/// <summary>
		/// Segundo ponto angular
		/// </summary>
		public Point PointSecond
		{
			get { return _PointSecond; }
			set
			{
				_PointSecond = value;
				OnChange();
			}
		}
		
		/// <summary>
		/// Distancia entre os dois pontos
		/// </summary>
		public double Distance
		{
			get { return (PointFirst - PointSecond).Length; }
		}
		
		/// <summary>
		/// Angulo entre os dois pontos
		/// </summary>
		public double Angle
		{
			get
			{
				// The line runs from the second point to the first, so swapping the points changes
				// the reported angle.
				FuncLine2D line = new FuncLine2D();
				line.Define(PointSecond, PointFirst);
				return line.AngleDegrees; 
			}
		}
		
		/// <summary>
		/// Angulo entre os dois pontos em radianos
		/// </summary>
		public double AngleRadian
		{
			// Converts degrees to radians, e.g. 90 degrees gives about 1.5708.
			get { return Angle * DegreesToRadian; }
		}
		
		private object objDebug;
		
		private AvatarBase _AvatarHost;
		/// <summary>
		/// Avatar que armazena o primeiro ponto angular
		/// </summary>
		public AvatarBase AvatarHost
		{
			get { return _AvatarHost; }
			set
			{
				// Unhooks the old avatar before hooking the new one, so only the current host
				// moves the first point.
				if (_AvatarHost != value)
				{
					if (_AvatarHost != null) _AvatarHost.OnChangePosition -= Avatar_OnChangePosition;
					_AvatarHost = value;
					if (_AvatarHost != null)
					{
						_AvatarHost.OnChangePosition += Avatar_OnChangePosition;
						// Setting a null host only unhooks it; the first point keeps its last
						// value.
						UpdateFirstPoint();
					}
				}
			}
		}
		
		public TangibleAngular()
		{
		}
		
		/// <summary>
		/// Requires AvatarHost to be set, since UpdateFirstPoint reads its position without a null
		/// check.
		/// </summary>
		public void Begin()
		{
			UpdateFirstPoint();
			UpdateSecondPoint();
		}
		
		public void End()
		{
		}
		
		private void UpdateFirstPoint()
		{
			// An undefined location leaves the first point unchanged and raises no Change.
			if (AvatarHost.Position.IsLocationDefined) PointFirst = AvatarHost.Position.Location;
		}
		
		/// <summary>
		/// Atualiza a posicao do segundo ponto
		/// </summary>
		private void UpdateSecondPoint()
		{
			// atualiza o segundo ponto com o ultimo cursor encontrado
			if (TangiblePoints.Count == 1)
			{
				var tpoint = TangiblePoints.Values.First();
				PointSecond = tpoint.PointCurrent.Location;
			}
		}
		
		
		private void Avatar_OnChangePosition(AvatarBase avatar)
		{
			UpdateFirstPoint();
		}
		
		protected virtual void OnChange()
		{
			if (Change != null) Change();
		}
		
		protected override void OnUpdateCursorsPoints()
		{
			UpdateSecondPoint();
		}
	}
}
