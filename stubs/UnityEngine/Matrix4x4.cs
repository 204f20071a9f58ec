// Stands in for UnityEngine.Matrix4x4 (column-vector convention, as in the engine).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Only part of Unity's Matrix4x4 is here: members such as MultiplyPoint (which divides by w),
	/// GetColumn, transpose, determinant, Ortho and LookAt are absent.
	/// </summary>
	[Serializable]
	public struct Matrix4x4 : IEquatable<Matrix4x4>
	{
		public float m00, m10, m20, m30;
		public float m01, m11, m21, m31;
		public float m02, m12, m22, m32;
		public float m03, m13, m23, m33;

		public float this[int row, int column]
		{
			get { return this[row + column * 4]; }
			set { this[row + column * 4] = value; }
		}

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
					case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
					case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
					case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
					case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
					case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
					case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		public static Matrix4x4 identity { get { Matrix4x4 m = new Matrix4x4(); m.m00 = m.m11 = m.m22 = m.m33 = 1f; return m; } }
		public static Matrix4x4 zero { get { return new Matrix4x4(); } }

		public Matrix4x4 inverse { get { return Inverse(this); } }


		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			Vector3 r;
			r.x = m00 * p.x + m01 * p.y + m02 * p.z + m03;
			r.y = m10 * p.x + m11 * p.y + m12 * p.z + m13;
			r.z = m20 * p.x + m21 * p.y + m22 * p.z + m23;
			return r;
		}
		public Vector3 MultiplyVector(Vector3 v)
		{
			Vector3 r;
			r.x = m00 * v.x + m01 * v.y + m02 * v.z;
			r.y = m10 * v.x + m11 * v.y + m12 * v.z;
			r.z = m20 * v.x + m21 * v.y + m22 * v.z;
			return r;
		}

		public static Matrix4x4 Translate(Vector3 v) { Matrix4x4 m = identity; m.m03 = v.x; m.m13 = v.y; m.m23 = v.z; return m; }
		public static Matrix4x4 Scale(Vector3 v) { Matrix4x4 m = new Matrix4x4(); m.m00 = v.x; m.m11 = v.y; m.m22 = v.z; m.m33 = 1f; return m; }
		public static Matrix4x4 Rotate(Quaternion q)
		{
			float x = q.x * 2f, y = q.y * 2f, z = q.z * 2f;
			float xx = q.x * x, yy = q.y * y, zz = q.z * z, xy = q.x * y, xz = q.x * z, yz = q.y * z, wx = q.w * x, wy = q.w * y, wz = q.w * z;
			Matrix4x4 m;
			m.m00 = 1f - (yy + zz); m.m10 = xy + wz; m.m20 = xz - wy; m.m30 = 0f;
			m.m01 = xy - wz; m.m11 = 1f - (xx + zz); m.m21 = yz + wx; m.m31 = 0f;
			m.m02 = xz + wy; m.m12 = yz - wx; m.m22 = 1f - (xx + yy); m.m32 = 0f;
			m.m03 = 0f; m.m13 = 0f; m.m23 = 0f; m.m33 = 1f;
			return m;
		}
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) { return Translate(pos) * Rotate(q) * Scale(s); }

		public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
		{
			float f = 1f / Mathf.Tan(fov * Mathf.Deg2Rad * 0.5f);
			Matrix4x4 m = new Matrix4x4();
			m.m00 = f / aspect; m.m11 = f; m.m22 = (zFar + zNear) / (zNear - zFar); m.m23 = 2f * zFar * zNear / (zNear - zFar); m.m32 = -1f;
			return m;
		}

		public static Matrix4x4 Inverse(Matrix4x4 m)
		{
			float[] a = new float[16], inv = new float[16];
			for (int row = 0; row < 4; row++) for (int c = 0; c < 4; c++) a[row * 4 + c] = m[row, c];
			inv[0] = a[5] * a[10] * a[15] - a[5] * a[11] * a[14] - a[9] * a[6] * a[15] + a[9] * a[7] * a[14] + a[13] * a[6] * a[11] - a[13] * a[7] * a[10];
			inv[4] = -a[4] * a[10] * a[15] + a[4] * a[11] * a[14] + a[8] * a[6] * a[15] - a[8] * a[7] * a[14] - a[12] * a[6] * a[11] + a[12] * a[7] * a[10];
			inv[8] = a[4] * a[9] * a[15] - a[4] * a[11] * a[13] - a[8] * a[5] * a[15] + a[8] * a[7] * a[13] + a[12] * a[5] * a[11] - a[12] * a[7] * a[9];
			inv[12] = -a[4] * a[9] * a[14] + a[4] * a[10] * a[13] + a[8] * a[5] * a[14] - a[8] * a[6] * a[13] - a[12] * a[5] * a[10] + a[12] * a[6] * a[9];
			inv[1] = -a[1] * a[10] * a[15] + a[1] * a[11] * a[14] + a[9] * a[2] * a[15] - a[9] * a[3] * a[14] - a[13] * a[2] * a[11] + a[13] * a[3] * a[10];
			inv[5] = a[0] * a[10] * a[15] - a[0] * a[11] * a[14] - a[8] * a[2] * a[15] + a[8] * a[3] * a[14] + a[12] * a[2] * a[11] - a[12] * a[3] * a[10];
			inv[9] = -a[0] * a[9] * a[15] + a[0] * a[11] * a[13] + a[8] * a[1] * a[15] - a[8] * a[3] * a[13] - a[12] * a[1] * a[11] + a[12] * a[3] * a[9];
			inv[13] = a[0] * a[9] * a[14] - a[0] * a[10] * a[13] - a[8] * a[1] * a[14] + a[8] * a[2] * a[13] + a[12] * a[1] * a[10] - a[12] * a[2] * a[9];
			inv[2] = a[1] * a[6] * a[15] - a[1] * a[7] * a[14] - a[5] * a[2] * a[15] + a[5] * a[3] * a[14] + a[13] * a[2] * a[7] - a[13] * a[3] * a[6];
			inv[6] = -a[0] * a[6] * a[15] + a[0] * a[7] * a[14] + a[4] * a[2] * a[15] - a[4] * a[3] * a[14] - a[12] * a[2] * a[7] + a[12] * a[3] * a[6];
			inv[10] = a[0] * a[5] * a[15] - a[0] * a[7] * a[13] - a[4] * a[1] * a[15] + a[4] * a[3] * a[13] + a[12] * a[1] * a[7] - a[12] * a[3] * a[5];
			inv[14] = -a[0] * a[5] * a[14] + a[0] * a[6] * a[13] + a[4] * a[1] * a[14] - a[4] * a[2] * a[13] - a[12] * a[1] * a[6] + a[12] * a[2] * a[5];
			inv[3] = -a[1] * a[6] * a[11] + a[1] * a[7] * a[10] + a[5] * a[2] * a[11] - a[5] * a[3] * a[10] - a[9] * a[2] * a[7] + a[9] * a[3] * a[6];
			inv[7] = a[0] * a[6] * a[11] - a[0] * a[7] * a[10] - a[4] * a[2] * a[11] + a[4] * a[3] * a[10] + a[8] * a[2] * a[7] - a[8] * a[3] * a[6];
			inv[11] = -a[0] * a[5] * a[11] + a[0] * a[7] * a[9] + a[4] * a[1] * a[11] - a[4] * a[3] * a[9] - a[8] * a[1] * a[7] + a[8] * a[3] * a[5];
			inv[15] = a[0] * a[5] * a[10] - a[0] * a[6] * a[9] - a[4] * a[1] * a[10] + a[4] * a[2] * a[9] + a[8] * a[1] * a[6] - a[8] * a[2] * a[5];
			float det = a[0] * inv[0] + a[1] * inv[4] + a[2] * inv[8] + a[3] * inv[12];
			if (det == 0f) return zero;
			det = 1f / det;
			Matrix4x4 res = new Matrix4x4();
			for (int row = 0; row < 4; row++) for (int c = 0; c < 4; c++) res[row, c] = inv[row * 4 + c] * det;
			return res;
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 r = new Matrix4x4();
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
			return r;
		}
		public static Vector4 operator *(Matrix4x4 m, Vector4 v)
		{
			return new Vector4(
				m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
				m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
				m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
				m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
		}
		/// <summary>
		/// Both == and != compare all 16 floats exactly here, whereas Unity compares each column
		/// with Vector4's ==, which tolerates tiny differences, so nearly equal matrices are equal
		/// there but not in this stub.
		/// </summary>
		public static bool operator ==(Matrix4x4 a, Matrix4x4 b) { return a.Equals(b); }
		public static bool operator !=(Matrix4x4 a, Matrix4x4 b) { return !a.Equals(b); }
		public override bool Equals(object other) { return other is Matrix4x4 && Equals((Matrix4x4)other); }
		public bool Equals(Matrix4x4 other) { for (int i = 0; i < 16; i++) if (this[i] != other[i]) return false; return true; }
		public override int GetHashCode() { int h = 0; for (int i = 0; i < 16; i++) h = h * 31 + this[i].GetHashCode(); return h; }
	}
}
