using System;
using System.Windows;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// Transform of a grid's content: translation, scale, rotation (degrees) and the center they
	/// turn about. A null part means "leave it as it is" (TangibleGrid.SetNextTransformContent).
	/// Location is the translation read as a point, the content origin; Position reads and writes
	/// the same parts as a Position.
	/// </summary>
	public struct GridTransform
	{
		public static readonly GridTransform IDENTITY = new GridTransform { Translate = new Vector(0, 0), Scale = 1, Rotation = 0 };

		public Vector? Translate { get; set; }
		public double? Scale { get; set; }
		public double? Rotation { get; set; }
		public Point? Center { get; set; }

		public double RotationRadian
		{
			get { return (Rotation ?? 0) * Math.PI / 180.0; }
			set { Rotation = value * 180.0 / Math.PI; }
		}

		public Point Location
		{
			get { return (Point)(Translate ?? new Vector(0, 0)); }
			set { Translate = (Vector)value; }
		}

		public Position Position
		{
			get { return new Position { Location = Location, Scale = Scale ?? 1, Rotation = Rotation ?? 0 }; }
			set
			{
				Location = value.LocationN ?? new Point(0, 0);
				Scale = value.ScaleN;
				Rotation = value.RotationN;
			}
		}
	}
}
