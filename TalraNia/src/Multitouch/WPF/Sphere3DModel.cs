/*
 * Builds a sphere as a ModelVisual3D whose single GeometryModel3D gets its mesh from Tessellate.
 * Each change to ThetaDiv, PhiDiv or Radius calls UpdateModel, which swaps in a whole new frozen
 * mesh rather than editing the old one. Tessellate lays out a grid of rings from one pole to the
 * other. It asks GetPosition, GetNormal and GetTextureCoordinate for each vertex, then joins
 * neighbouring rings with two triangles per cell.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Controls.Primitives;

namespace TalraNia.Multitouch.WPF
{
	public class Sphere3DModel : ModelVisual3D
	{
		#region Properties

		#region Material

		public Material Material
		{
			get { return ((GeometryModel3D)Visual3DModel).Material; }
			set { ((GeometryModel3D)Visual3DModel).Material = value; }
		}

		#endregion

		#region ThetaDiv/PhiDiv

		/// <summary>
		/// These are the step counts around the vertical axis and from pole to pole. The default 15
		/// by 15 gives 16 × 16 = 256 vertices and 15 × 15 × 2 = 450 triangles.
		/// </summary>
		private int _ThetaDiv = 15;
		private int _PhiDiv = 15;

		public int ThetaDiv
		{
			get { return _ThetaDiv; }
			set
			{
				_ThetaDiv = value;
				UpdateModel();
			}
		}

		public int PhiDiv
		{
			get { return _PhiDiv; }
			set
			{
				_PhiDiv = value;

				UpdateModel();
			}
		}

		#endregion

		#region Radius

		private double _radius = 1d;

		public double Radius
		{
			get { return _radius; }
			set
			{
				_radius = value;
				UpdateModel();
			}
		}

		#endregion

		#endregion

		#region Public

		public Sphere3DModel()
		{
			GeometryModel3D model = new GeometryModel3D();

			Visual3DModel = model;

			model.Material = new DiffuseMaterial(Brushes.Blue);

			UpdateModel();
		}

		#endregion

		#region Private

		private void UpdateModel()
		{
			((GeometryModel3D)Visual3DModel).Geometry = Tessellate(ThetaDiv, PhiDiv, Radius);
		}

		#endregion


		/// <summary>
		/// phi is measured from the +Y pole, since y = radius·cos phi. theta turns around Y
		/// starting at +Z, so theta 0 with phi π/2 gives (0, 0, radius).
		/// </summary>
		private static Point3D GetPosition(double theta, double phi, double radius)
		{
			double x = radius * Math.Sin(theta) * Math.Sin(phi);
			double y = radius * Math.Cos(phi);
			double z = radius * Math.Cos(theta) * Math.Sin(phi);

			return new Point3D(x, y, z);
		}

		private static Vector3D GetNormal(double theta, double phi)
		{
			return (Vector3D)GetPosition(theta, phi, 1);
		}

		private static System.Windows.Point GetTextureCoordinate(double theta, double phi)
		{
			return new System.Windows.Point(theta / (2 * Math.PI), phi / Math.PI);
		}


		internal static MeshGeometry3D Tessellate(int tDiv, int pDiv, double radius)
		{
			double alpha = Easy3D.ConvertDegreesToRadians(360d) / tDiv;
			double beta = Easy3D.ConvertDegreesToRadians(180d) / pDiv;

			MeshGeometry3D mesh = new MeshGeometry3D();

			// Each ring holds tDiv + 1 vertices, so the seam where theta reaches a full turn gets
			// its own copy with u = 1 instead of reusing u = 0.
			for (int phi = 0; phi <= pDiv; phi++)
			{
				double phiAngle = phi * beta;

				for (int theta = 0; theta <= tDiv; theta++)
				{
					double thetaAngle = theta * alpha;

					mesh.Positions.Add(GetPosition(thetaAngle, phiAngle, radius));
					mesh.Normals.Add(GetNormal(thetaAngle, phiAngle));
					mesh.TextureCoordinates.Add(GetTextureCoordinate(thetaAngle, phiAngle));
				}
			}

			for (int phi = 0; phi < pDiv; phi++)
			{
				for (int theta = 0; theta < tDiv; theta++)
				{
					int a = theta;
					int b = theta + 1;

					// c and d are the first vertex indices of this ring and of the next one. With
					// tDiv 15 and phi 2, c = 32 and d = 48.
					int c = phi * (tDiv + 1);
					int d = (phi + 1) * (tDiv + 1);

					mesh.TriangleIndices.Add(a + c);
					mesh.TriangleIndices.Add(a + d);
					mesh.TriangleIndices.Add(b + c);

					mesh.TriangleIndices.Add(b + c);
					mesh.TriangleIndices.Add(a + d);
					mesh.TriangleIndices.Add(b + d);
				}
			}

			mesh.Freeze();

			return mesh;
		}

	}
}
