// Replacement for HelixToolkit.Wpf, which no package registry serves, written from this project's
// callers: ResourceCollection.Create and Resource.LoadSourceCore call ModelImporter.Load(path) and
// nothing else. It reads Wavefront OBJ (v, vn, vt and f, polygons fan-triangulated, negative
// indices relative to the end), OBJZ (a zip holding an .obj), binary and ASCII STL and OFF into a
// Model3DGroup of one mesh with a grey material; OBJ materials (mtllib, usemtl) are not read. Every
// other format (.3ds, .lwo) is refused with a NotSupportedException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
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
                using (TextReader reader = File.OpenText(path))
                    ReadObj(reader, mesh);
            else if (ext == ".objz")
                ReadObjz(path, mesh);
            else if (ext == ".stl")
                ReadStl(path, mesh);
            else if (ext == ".off")
                ReadOff(path, mesh);
            else
                throw new NotSupportedException(String.Format(
                    "Cannot import '{0}': only .obj, .objz, .stl and .off models are read; .3ds, .lwo and other formats are refused.", path));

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

        static int Integer(string s)
        {
            return int.Parse(s, CultureInfo.InvariantCulture);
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
            int i = Integer(s);
            return i < 0 ? count + i : i - 1;
        }

        static void ReadObj(TextReader reader, Mesh mesh)
        {
            List<Point3D> v = new List<Point3D>();
            List<Vector3D> vn = new List<Vector3D>();
            List<Point> vt = new List<Point>();
            // One mesh vertex per distinct (position, texture, normal) triple.
            Dictionary<string, int> vertices = new Dictionary<string, int>();

            string line;
            while ((line = reader.ReadLine()) != null)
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

        static void ReadObjz(string path, Mesh mesh)
        {
            using (ZipArchive zip = new ZipArchive(File.OpenRead(path)))
            {
                ZipArchiveEntry entry = zip.Entries.FirstOrDefault(e => e.Name.EndsWith(".obj", StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                    throw new NotSupportedException(String.Format("Cannot import '{0}': the archive holds no .obj file.", path));
                using (TextReader reader = new StreamReader(entry.Open()))
                    ReadObj(reader, mesh);
            }
        }

        /// <summary>
        /// A binary STL is an 80-byte header, the triangle count, then 50 bytes a triangle: its normal
        /// and three vertices as little-endian floats, and two attribute bytes. A file of exactly that
        /// size is read as binary, any other as ASCII.
        /// </summary>
        static void ReadStl(string path, Mesh mesh)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                byte[] header = reader.ReadBytes(84);
                if (header.Length == 84 && reader.BaseStream.Length == 84 + 50L * BitConverter.ToUInt32(header, 80))
                {
                    for (long n = BitConverter.ToUInt32(header, 80); n > 0; n--)
                    {
                        reader.ReadBytes(12);
                        for (int i = 0; i < 3; i++)
                        {
                            mesh.Indices.Add(mesh.Positions.Count);
                            mesh.Positions.Add(new Point3D(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
                        }
                        reader.ReadUInt16();
                    }
                    return;
                }
            }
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
                throw new NotSupportedException(String.Format("Cannot import '{0}': neither a binary nor an ASCII STL file.", path));
        }

        /// <summary>
        /// OFF: the keyword, the vertex, face and edge counts (on its line or the next), the vertices,
        /// then each face as its number of vertices and their indices from 0, a polygon
        /// fan-triangulated like OBJ's; colours after a vertex or face and # comments are not read.
        /// </summary>
        static void ReadOff(string path, Mesh mesh)
        {
            List<string[]> lines = File.ReadLines(path).Select(l => Words(l.Split('#')[0])).Where(w => w.Length > 0).ToList();
            if (lines.Count == 0 || lines[0][0] != "OFF")
                throw new NotSupportedException(String.Format("Cannot import '{0}': not an OFF file.", path));
            if (lines[0].Length == 1)
                lines.RemoveAt(0);
            else
                lines[0] = lines[0].Skip(1).ToArray();

            int vertices = Integer(lines[0][0]), faces = Integer(lines[0][1]);
            for (int i = 1; i <= vertices; i++)
                mesh.Positions.Add(new Point3D(Number(lines[i][0]), Number(lines[i][1]), Number(lines[i][2])));
            for (int i = vertices + 1; i <= vertices + faces; i++)
            {
                int[] face = lines[i].Skip(1).Take(Integer(lines[i][0])).Select(Integer).ToArray();
                for (int j = 2; j < face.Length; j++)
                    mesh.Indices.AddRange(new int[] { face[0], face[j - 1], face[j] });
            }
        }
    }
}
