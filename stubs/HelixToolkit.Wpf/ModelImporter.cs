// Replacement for HelixToolkit.Wpf, which no package registry serves, written from this project's
// callers: ResourceCollection.Create and Resource.LoadSourceCore call ModelImporter.Load(path) and
// nothing else. It reads Wavefront OBJ (v, vn, vt and f, polygons fan-triangulated, negative
// indices relative to the end) and ASCII STL into a Model3DGroup of one mesh with a grey material;
// OBJ materials (mtllib, usemtl) are not read. Every other format (.3ds, .lwo, .objz, .off, binary
// STL) is refused with a NotSupportedException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class ModelImporter
    {
        public static Model3DGroup Load(string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            Mesh mesh = new Mesh();
            if (ext == ".obj")
                ReadObj(path, mesh);
            else if (ext == ".stl")
                ReadStl(path, mesh);
            else
                throw new NotSupportedException(String.Format(
                    "Cannot import '{0}': only Wavefront .obj and ASCII .stl models are read; .3ds, .lwo, .objz, .off and other formats are refused.", path));

            Model3DGroup group = new Model3DGroup();
            group.Children.Add(new GeometryModel3D(mesh.ToGeometry(), new DiffuseMaterial(Brushes.Gray)));
            return group;
        }

        class Mesh
        {
            public List<Point3D> Positions = new List<Point3D>();
            public List<Vector3D> Normals = new List<Vector3D>();
            public List<Point> TextureCoordinates = new List<Point>();
            public List<int> Indices = new List<int>();

            public MeshGeometry3D ToGeometry()
            {
                MeshGeometry3D geometry = new MeshGeometry3D();
                geometry.Positions = new Point3DCollection(Positions);
                geometry.TriangleIndices = new Int32Collection(Indices);
                // Normals and texture coordinates are kept only when every vertex has one.
                if (Normals.Count == Positions.Count)
                    geometry.Normals = new Vector3DCollection(Normals);
                if (TextureCoordinates.Count == Positions.Count)
                    geometry.TextureCoordinates = new PointCollection(TextureCoordinates);
                return geometry;
            }
        }

        static double Number(string s)
        {
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static string[] Words(string line)
        {
            return line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// OBJ indices start at 1; a negative one counts back from the last element read so far.
        /// </summary>
        static int Index(string s, int count)
        {
            int i = int.Parse(s, CultureInfo.InvariantCulture);
            return i < 0 ? count + i : i - 1;
        }

        static void ReadObj(string path, Mesh mesh)
        {
            List<Point3D> v = new List<Point3D>();
            List<Vector3D> vn = new List<Vector3D>();
            List<Point> vt = new List<Point>();
            // One mesh vertex per distinct (position, texture, normal) triple.
            Dictionary<string, int> vertices = new Dictionary<string, int>();

            foreach (string line in File.ReadLines(path))
            {
                string[] w = Words(line);
                if (w.Length == 0) continue;
                switch (w[0])
                {
                    case "v": v.Add(new Point3D(Number(w[1]), Number(w[2]), Number(w[3]))); break;
                    case "vn": vn.Add(new Vector3D(Number(w[1]), Number(w[2]), Number(w[3]))); break;
                    // OBJ's v axis points up, WPF's texture y axis down.
                    case "vt": vt.Add(new Point(Number(w[1]), w.Length > 2 ? 1 - Number(w[2]) : 0)); break;
                    case "f":
                        int first = -1, previous = -1;
                        for (int i = 1; i < w.Length; i++)
                        {
                            string[] ix = w[i].Split('/');
                            int p = Index(ix[0], v.Count);
                            int t = ix.Length > 1 && ix[1] != "" ? Index(ix[1], vt.Count) : -1;
                            int n = ix.Length > 2 && ix[2] != "" ? Index(ix[2], vn.Count) : -1;
                            string key = p + "/" + t + "/" + n;
                            int k;
                            if (!vertices.TryGetValue(key, out k))
                            {
                                k = mesh.Positions.Count;
                                vertices.Add(key, k);
                                mesh.Positions.Add(v[p]);
                                if (t >= 0) mesh.TextureCoordinates.Add(vt[t]);
                                if (n >= 0) mesh.Normals.Add(vn[n]);
                            }
                            if (i == 1)
                                first = k;
                            else if (i > 2)
                                mesh.Indices.AddRange(new int[] { first, previous, k });
                            previous = k;
                        }
                        break;
                }
            }
        }

        static void ReadStl(string path, Mesh mesh)
        {
            foreach (string line in File.ReadLines(path))
            {
                string[] w = Words(line);
                if (w.Length == 4 && w[0] == "vertex")
                {
                    mesh.Indices.Add(mesh.Positions.Count);
                    mesh.Positions.Add(new Point3D(Number(w[1]), Number(w[2]), Number(w[3])));
                }
            }
            if (mesh.Positions.Count == 0 || mesh.Positions.Count % 3 != 0)
                throw new NotSupportedException(String.Format("Cannot import '{0}': not an ASCII STL file (binary STL is refused).", path));
        }
    }
}
