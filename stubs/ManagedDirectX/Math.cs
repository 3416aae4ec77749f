// Stand-in for Managed DirectX 9: the math types of Microsoft.DirectX (row vectors, left-handed),
// handing on to System.Numerics for the arithmetic.
using System;
using N = System.Numerics;

namespace Microsoft.DirectX
{
	public class DirectXException : Exception
	{
		public DirectXException(string message) : base(message)
		{
		}
	}

	public struct Vector2
	{
		public float X, Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public static float Length(Vector2 v)
		{
			return new N.Vector2(v.X, v.Y).Length();
		}

		public void Normalize()
		{
			N.Vector2 n = N.Vector2.Normalize(new N.Vector2(X, Y));
			X = n.X;
			Y = n.Y;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X + b.X, a.Y + b.Y);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X - b.X, a.Y - b.Y);
		}

		public static Vector2 operator *(float f, Vector2 v)
		{
			return new Vector2(f * v.X, f * v.Y);
		}
	}

	public struct Vector3
	{
		public float X, Y, Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3 operator -(Vector3 v)
		{
			return new Vector3(-v.X, -v.Y, -v.Z);
		}

		// Transforms (x, y, z, 1) and projects the result back to w = 1.
		public static Vector3 TransformCoordinate(Vector3 v, Matrix m)
		{
			Vector4 t = Transform(v, m);
			return new Vector3(t.X / t.W, t.Y / t.W, t.Z / t.W);
		}

		public static Vector4 Transform(Vector3 v, Matrix m)
		{
			N.Vector4 t = N.Vector4.Transform(new N.Vector3(v.X, v.Y, v.Z), m.m);
			return new Vector4(t.X, t.Y, t.Z, t.W);
		}
	}

	public struct Vector4
	{
		public float X, Y, Z, W;

		public Vector4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public void Normalize()
		{
			N.Vector4 n = N.Vector4.Normalize(new N.Vector4(X, Y, Z, W));
			X = n.X;
			Y = n.Y;
			Z = n.Z;
			W = n.W;
		}
	}

	public struct Matrix
	{
		/// <summary>
		/// Managed DirectX's Matrix exposes public M11–M44 fields. This stub has none and keeps the
		/// values in an internal System.Numerics matrix.
		/// </summary>
		internal N.Matrix4x4 m;

		Matrix(N.Matrix4x4 m)
		{
			this.m = m;
		}

		public static Matrix Identity
		{
			get { return new Matrix(N.Matrix4x4.Identity); }
		}

		public static Matrix RotationX(float angle)
		{
			return new Matrix(N.Matrix4x4.CreateRotationX(angle));
		}

		public static Matrix RotationY(float angle)
		{
			return new Matrix(N.Matrix4x4.CreateRotationY(angle));
		}

		public static Matrix RotationZ(float angle)
		{
			return new Matrix(N.Matrix4x4.CreateRotationZ(angle));
		}

		public static Matrix Scaling(float x, float y, float z)
		{
			return new Matrix(N.Matrix4x4.CreateScale(x, y, z));
		}

		public static Matrix Translation(float x, float y, float z)
		{
			return new Matrix(N.Matrix4x4.CreateTranslation(x, y, z));
		}

		public static Matrix Translation(Vector3 v)
		{
			return Translation(v.X, v.Y, v.Z);
		}

		// Left-handed perspective: view depth zn maps to 0, zf to 1.
		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float zn, float zf)
		{
			float yScale = (float)(1.0 / Math.Tan(fieldOfViewY / 2.0));
			N.Matrix4x4 p = new N.Matrix4x4();
			p.M11 = yScale / aspectRatio;
			p.M22 = yScale;
			p.M33 = zf / (zf - zn);
			p.M34 = 1;
			p.M43 = -zn * zf / (zf - zn);
			return new Matrix(p);
		}

		public static Matrix operator *(Matrix a, Matrix b)
		{
			return new Matrix(a.m * b.m);
		}
	}
}
