// Stand-in for the engine library (Purple), which is not available: the 4x4 matrix of
// Purple.Math. Rows are A to D, columns 1 to 4; vectors are rows multiplied from the left
// (Direct3D's convention), so a translation sits in row D.
namespace Purple.Math
{
	public struct Matrix4
	{
		public float A1, A2, A3, A4;
		public float B1, B2, B3, B4;
		public float C1, C2, C3, C4;
		public float D1, D2, D3, D4;

		public Matrix4(float a1, float a2, float a3, float a4, float b1, float b2, float b3, float b4,
			float c1, float c2, float c3, float c4, float d1, float d2, float d3, float d4)
		{
			A1 = a1; A2 = a2; A3 = a3; A4 = a4;
			B1 = b1; B2 = b2; B3 = b3; B4 = b4;
			C1 = c1; C2 = c2; C3 = c3; C4 = c4;
			D1 = d1; D2 = d2; D3 = d3; D4 = d4;
		}

		public static Matrix4 Identity
		{
			get { return new Matrix4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1); }
		}

		public static Matrix4 Translation(float x, float y, float z)
		{
			return new Matrix4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1);
		}

		/// <summary>Orthogonal projection of a width x height view centred on the origin, mapping
		/// depth near..far to 0..1.</summary>
		public static Matrix4 Orthogonal(float width, float height, float near, float far)
		{
			return new Matrix4(2 / width, 0, 0, 0, 0, 2 / height, 0, 0, 0, 0, 1 / (far - near), 0, 0, 0, near / (near - far), 1);
		}

		/// <summary>The translation part (row D).</summary>
		public Vector3 TranslationVector
		{
			get { return new Vector3(D1, D2, D3); }
			set { D1 = value.X; D2 = value.Y; D3 = value.Z; }
		}

		public static Matrix4 RotationX(float angle)
		{
			float c = (float)System.Math.Cos(angle), s = (float)System.Math.Sin(angle);
			return new Matrix4(1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, 0, 0, 0, 1);
		}

		public static Matrix4 RotationY(float angle)
		{
			float c = (float)System.Math.Cos(angle), s = (float)System.Math.Sin(angle);
			return new Matrix4(c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1);
		}

		public static Matrix4 RotationZ(float angle)
		{
			float c = (float)System.Math.Cos(angle), s = (float)System.Math.Sin(angle);
			return new Matrix4(c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
		}

		/// <summary>Rotation about X, then Y, then Z.</summary>
		public static Matrix4 Rotation(float x, float y, float z)
		{
			return RotationX(x) * RotationY(y) * RotationZ(z);
		}

		/// <summary>Spline through the keys: runs from b (t = 0) to c (t = 1), with a and d as the
		/// neighbouring keys (Catmull-Rom, element by element).</summary>
		public static Matrix4 Squad(Matrix4 a, Matrix4 b, Matrix4 c, Matrix4 d, float t)
		{
			float[] ea = a.Elements(), eb = b.Elements(), ec = c.Elements(), ed = d.Elements(), r = new float[16];
			for (int i = 0; i < 16; i++)
				r[i] = 0.5f * (2 * eb[i] + (ec[i] - ea[i]) * t + (2 * ea[i] - 5 * eb[i] + 4 * ec[i] - ed[i]) * t * t
					+ (3 * eb[i] - ea[i] - 3 * ec[i] + ed[i]) * t * t * t);
			return new Matrix4(r[0], r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8], r[9], r[10], r[11], r[12], r[13], r[14], r[15]);
		}

		float[] Elements()
		{
			return new float[] { A1, A2, A3, A4, B1, B2, B3, B4, C1, C2, C3, C4, D1, D2, D3, D4 };
		}

		public static Matrix4 operator *(Matrix4 a, Matrix4 b)
		{
			return new Matrix4(
				a.A1 * b.A1 + a.A2 * b.B1 + a.A3 * b.C1 + a.A4 * b.D1, a.A1 * b.A2 + a.A2 * b.B2 + a.A3 * b.C2 + a.A4 * b.D2,
				a.A1 * b.A3 + a.A2 * b.B3 + a.A3 * b.C3 + a.A4 * b.D3, a.A1 * b.A4 + a.A2 * b.B4 + a.A3 * b.C4 + a.A4 * b.D4,
				a.B1 * b.A1 + a.B2 * b.B1 + a.B3 * b.C1 + a.B4 * b.D1, a.B1 * b.A2 + a.B2 * b.B2 + a.B3 * b.C2 + a.B4 * b.D2,
				a.B1 * b.A3 + a.B2 * b.B3 + a.B3 * b.C3 + a.B4 * b.D3, a.B1 * b.A4 + a.B2 * b.B4 + a.B3 * b.C4 + a.B4 * b.D4,
				a.C1 * b.A1 + a.C2 * b.B1 + a.C3 * b.C1 + a.C4 * b.D1, a.C1 * b.A2 + a.C2 * b.B2 + a.C3 * b.C2 + a.C4 * b.D2,
				a.C1 * b.A3 + a.C2 * b.B3 + a.C3 * b.C3 + a.C4 * b.D3, a.C1 * b.A4 + a.C2 * b.B4 + a.C3 * b.C4 + a.C4 * b.D4,
				a.D1 * b.A1 + a.D2 * b.B1 + a.D3 * b.C1 + a.D4 * b.D1, a.D1 * b.A2 + a.D2 * b.B2 + a.D3 * b.C2 + a.D4 * b.D2,
				a.D1 * b.A3 + a.D2 * b.B3 + a.D3 * b.C3 + a.D4 * b.D3, a.D1 * b.A4 + a.D2 * b.B4 + a.D3 * b.C4 + a.D4 * b.D4);
		}
	}
}
