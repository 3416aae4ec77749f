// Stand-in for Managed DirectX 9 (Microsoft.DirectX.Direct3D.Mesh): reads the faces and materials of a text .x file.
// Drawing a subset rasterises nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.DirectX.Direct3D
{
	[Flags] public enum MeshFlags { Managed = 1, ManagedVertexBuffer = 2, OptimizeVertexCache = 4, OptimizeStripeReorder = 8 }
	[Flags] public enum VertexFormats { Position = 1 }

	public struct MeshOptions
	{
		public MeshFlags Value;
	}

	public class Mesh : IDisposable
	{
		public readonly Device Device;
		MeshFlags options;
		float[] positions;	// x, y, z of each vertex
		int[] indices;		// three vertices a face
		int[] attributes;	// the material of each face
		public readonly int NumberAttributes;
		public bool Disposed;

		Mesh(Device device, MeshFlags options, float[] positions, int[] indices, int[] attributes, int numberAttributes)
		{
			Device = device;
			this.options = options;
			this.positions = positions;
			this.indices = indices;
			this.attributes = attributes;
			NumberAttributes = numberAttributes;
		}

		public int NumberFaces
		{
			get { return indices.Length / 3; }
		}

		public MeshOptions Options
		{
			get
			{
				MeshOptions o = new MeshOptions();
				o.Value = options;
				return o;
			}
		}

		public VertexFormats VertexFormat
		{
			// Normals and texture coordinates in the file are not read, unlike the real mesh,
			// whose vertex format follows the file.
			get { return VertexFormats.Position; }
		}

		// Reads every mesh of the file into one, with the materials in the order their faces name them.
		public static Mesh FromFile(string filename, MeshFlags options, Device device, out ExtendedMaterial[] materials)
		{
			List<string> t = new List<string>();
			// Only text is tokenised here, so binary and compressed .x files, which the real
			// loader also reads, are not handled.
			foreach (Match m in Regex.Matches(Regex.Replace(File.ReadAllText(filename), "(//|#)[^\n]*", ""), "\"[^\"]*\"|[{}]|[^\\s;,{}\"]+"))
				t.Add(m.Value);
			Dictionary<string, ExtendedMaterial> named = new Dictionary<string, ExtendedMaterial>();
			List<ExtendedMaterial> found = new List<ExtendedMaterial>();
			List<float> positions = new List<float>();
			List<int> indices = new List<int>(), attributes = new List<int>();
			bool anyMesh = false;
			for (int i = 0; i < t.Count; )
			{
				if (t[i] == "template")
					i = Skip(t, i);
				else if (t[i] == "Material")
				{
					string name = t[i + 1] == "{" ? null : t[i + 1];
					ExtendedMaterial material = ReadMaterial(t, ref i);
					if (name != null)
						named[name] = material;
				}
				else if (t[i] == "Mesh")
				{
					anyMesh = true;
					i += t[i + 1] == "{" ? 2 : 3;
					int firstVertex = positions.Count / 3, firstMaterial = found.Count;
					int nv = int.Parse(t[i++]);
					for (int k = 0; k < nv * 3; k++)
						positions.Add(float.Parse(t[i++], CultureInfo.InvariantCulture));
					int nf = int.Parse(t[i++]);
					List<int> faceOfTriangle = new List<int>();
					for (int f = 0; f < nf; f++)
					{
						int corners = int.Parse(t[i++]);
						int[] c = new int[corners];
						for (int k = 0; k < corners; k++)
							c[k] = firstVertex + int.Parse(t[i++]);
						// a polygon is a fan of triangles
						for (int k = 2; k < corners; k++)
						{
							indices.AddRange(new int[] { c[0], c[k - 1], c[k] });
							faceOfTriangle.Add(f);
						}
					}
					int[] materialOfFace = { 0 };
					while (t[i] != "}")
					{
						if (t[i] != "MeshMaterialList")
						{
							i = Skip(t, i);
							continue;
						}
						i = t.IndexOf("{", i) + 1;
						i++;	// the number of materials
						materialOfFace = new int[int.Parse(t[i++])];
						for (int k = 0; k < materialOfFace.Length; k++)
							materialOfFace[k] = int.Parse(t[i++]);
						while (t[i] != "}")
						{
							if (t[i] == "{")
							{
								found.Add(named[t[i + 1]]);
								i += 3;
							}
							else
								found.Add(ReadMaterial(t, ref i));
						}
						i++;
					}
					i++;
					foreach (int f in faceOfTriangle)
						attributes.Add(firstMaterial + materialOfFace[Math.Min(f, materialOfFace.Length - 1)]);
				}
				else
					i++;
			}
			if (!anyMesh)
				throw new DirectXException("No mesh in " + filename + ".");
			materials = found.ToArray();
			return new Mesh(device, options, positions.ToArray(), indices.ToArray(), attributes.ToArray(), Math.Max(1, found.Count));
		}

		public static Mesh FromFile(string filename, MeshFlags options, Device device, out GraphicsStream adjacency)
		{
			ExtendedMaterial[] materials;
			Mesh mesh = FromFile(filename, options, device, out materials);
			adjacency = new GraphicsStream(new int[mesh.NumberFaces * 3]);
			mesh.GenerateAdjacency(0, adjacency.data);
			return mesh;
		}

		// From t[i], past the block that follows.
		static int Skip(List<string> t, int i)
		{
			i = t.IndexOf("{", i);
			for (int depth = 0; ; i++)
			{
				if (t[i] == "{")
					depth++;
				else if (t[i] == "}" && --depth == 0)
					return i + 1;
			}
		}

		// Material [name] { r; g; b; a;; power; specular r; g; b;; emissive r; g; b;; [TextureFilename { "file"; }] }
		static ExtendedMaterial ReadMaterial(List<string> t, ref int i)
		{
			i = t.IndexOf("{", i) + 1;
			float[] c = new float[4];
			for (int k = 0; k < 4; k++)
				c[k] = float.Parse(t[i + k], CultureInfo.InvariantCulture);
			ExtendedMaterial material = new ExtendedMaterial();
			// Only the diffuse colour is kept: power, specular and emissive are skipped, and
			// Ambient and Specular stay empty, where the real loader fills specular and emissive
			// from the file.
			material.Material3D.Diffuse = Color.FromArgb((int)(c[3] * 255), (int)(c[0] * 255), (int)(c[1] * 255), (int)(c[2] * 255));
			for (i += 11; t[i] != "}"; )
			{
				if (t[i] == "TextureFilename")
				{
					i = t.IndexOf("{", i) + 1;
					material.TextureFilename = t[i].Trim('"');
				}
				i = Skip(t, i - 1);
			}
			i++;
			return material;
		}

		// For each edge of each face, the face across it, or -1. Vertices less than epsilon apart count as one.
		public void GenerateAdjacency(float epsilon, int[] adjacency)
		{
			Dictionary<Tuple<double, double, double>, int> at = new Dictionary<Tuple<double, double, double>, int>();
			int[] vertex = new int[positions.Length / 3];
			for (int v = 0; v < vertex.Length; v++)
			{
				vertex[v] = v;
				if (epsilon > 0)
				{
					Tuple<double, double, double> key = Tuple.Create(Math.Round(positions[v * 3] / epsilon), Math.Round(positions[v * 3 + 1] / epsilon), Math.Round(positions[v * 3 + 2] / epsilon));
					if (!at.TryGetValue(key, out vertex[v]))
						at[key] = vertex[v] = v;
				}
			}
			Dictionary<Tuple<int, int>, int> edges = new Dictionary<Tuple<int, int>, int>();
			for (int e = 0; e < indices.Length; e++)
			{
				adjacency[e] = -1;
				int a = vertex[indices[e]], b = vertex[indices[e % 3 == 2 ? e - 2 : e + 1]];
				Tuple<int, int> edge = Tuple.Create(Math.Min(a, b), Math.Max(a, b));
				int other;
				if (edges.TryGetValue(edge, out other))
				{
					adjacency[e] = other / 3;
					adjacency[other] = e / 3;
				}
				else
					edges[edge] = e;
			}
		}

		// Sorts the faces by material, as every optimisation does.
		public void OptimizeInPlace(MeshFlags flags, int[] adjacencyIn)
		{
			int[] order = Enumerable.Range(0, NumberFaces).OrderBy(f => attributes[f]).ToArray();
			indices = order.SelectMany(f => new int[] { indices[f * 3], indices[f * 3 + 1], indices[f * 3 + 2] }).ToArray();
			attributes = order.Select(f => attributes[f]).ToArray();
		}

		public void OptimizeInPlace(MeshFlags flags, GraphicsStream adjacencyIn)
		{
			OptimizeInPlace(flags, adjacencyIn.data);
		}

		public Mesh Clone(MeshFlags options, VertexFormats vertexFormat, Device device)
		{
			// The clone shares this mesh's arrays and ignores vertexFormat, where the real Clone
			// copies the data into a new mesh of that format.
			return new Mesh(device, options, positions, indices, attributes, NumberAttributes);
		}

		public void DrawSubset(int attributeId)
		{
		}

		public void Dispose()
		{
			Disposed = true;
		}
	}
}
