// Stand-in for the engine library (Purple), which is not available: the vector types of
// Purple.Math.
namespace Purple.Math
{
	public struct Vector2
	{
		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public static Vector2 Zero { get { return new Vector2(0, 0); } }
		public static Vector2 One { get { return new Vector2(1, 1); } }

		public float Length() { return (float)System.Math.Sqrt(X * X + Y * Y); }

		/// <summary>The vector scaled to length one (a zero vector stays zero).</summary>
		public static Vector2 Unit(Vector2 v)
		{
			float length = v.Length();
			return length == 0 ? v : v * (1 / length);
		}

		/// <summary>The vector turned by a quarter turn counter-clockwise.</summary>
		public static Vector2 Ortho(Vector2 v) { return new Vector2(-v.Y, v.X); }

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
		public static Vector2 operator -(Vector2 a) { return new Vector2(-a.X, -a.Y); }
		public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.X * f, a.Y * f); }
	}

	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vector3(Vector2 v) : this(v.X, v.Y, 0)
		{
		}

		public static Vector3 Zero { get { return new Vector3(0, 0, 0); } }

		public Vector2 Vector2 { get { return new Vector2(X, Y); } }
		/// <summary>The vector with Y and Z swapped, e.g. a mouse move in the ground plane.</summary>
		public Vector3 XZY { get { return new Vector3(X, Z, Y); } }

		public float Length() { return (float)System.Math.Sqrt(X * X + Y * Y + Z * Z); }

		public static Vector3 Unit(Vector3 v)
		{
			float length = v.Length();
			return length == 0 ? v : v * (1 / length);
		}

		/// <summary>Turns a direction by pitch (about X), then yaw (about Y).</summary>
		public static Vector3 Rotate(Vector3 v, float pitch, float yaw)
		{
			return v * Matrix4.Rotation(pitch, yaw, 0);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
		public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.X * f, a.Y * f, a.Z * f); }
		public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
		public override bool Equals(object obj) { return obj is Vector3 && this == (Vector3)obj; }
		public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode(); }

		/// <summary>Transforms a point (w = 1) by a matrix, vectors being rows.</summary>
		public static Vector3 operator *(Vector3 v, Matrix4 m)
		{
			return new Vector3(v.X * m.A1 + v.Y * m.B1 + v.Z * m.C1 + m.D1,
				v.X * m.A2 + v.Y * m.B2 + v.Z * m.C2 + m.D2,
				v.X * m.A3 + v.Y * m.B3 + v.Z * m.C3 + m.D3);
		}
	}

	public struct Vector4
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Vector4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public static Vector4 operator +(Vector4 a, Vector4 b) { return new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W); }
		public static Vector4 operator *(Vector4 a, float f) { return new Vector4(a.X * f, a.Y * f, a.Z * f, a.W * f); }
	}
}
