// Stand-in for the Unity engine's Matrix4x4 (UnityEngine): a value type that computes for real.
// mRC is the element in row R, column C; points are columns, multiplied from the right.
using System;
using System.Linq;

namespace UnityEngine
{
    public partial struct Matrix4x4 : IEquatable<Matrix4x4>
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        // The elements row by row: index = row * 4 + column.
        private float[] Rows()
        {
            return new[] { m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33 };
        }

        private static Matrix4x4 FromRows(float[] e)
        {
            Matrix4x4 m = new Matrix4x4();
            m.m00 = e[0]; m.m01 = e[1]; m.m02 = e[2]; m.m03 = e[3];
            m.m10 = e[4]; m.m11 = e[5]; m.m12 = e[6]; m.m13 = e[7];
            m.m20 = e[8]; m.m21 = e[9]; m.m22 = e[10]; m.m23 = e[11];
            m.m30 = e[12]; m.m31 = e[13]; m.m32 = e[14]; m.m33 = e[15];
            return m;
        }

        public static Matrix4x4 identity
        {
            get
            {
                Matrix4x4 m = new Matrix4x4();
                m.m00 = 1f;
                m.m11 = 1f;
                m.m22 = 1f;
                m.m33 = 1f;
                return m;
            }
        }

        // Scale first, then rotate, then move.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 right = q * Vector3.right * s.x;
            Vector3 up = q * Vector3.up * s.y;
            Vector3 forward = q * Vector3.forward * s.z;
            return FromRows(new[]
            {
                right.x, up.x, forward.x, pos.x,
                right.y, up.y, forward.y, pos.y,
                right.z, up.z, forward.z, pos.z,
                0f, 0f, 0f, 1f,
            });
        }

        // The inverse by cofactors; a matrix that has none gives all zeros.
        public Matrix4x4 inverse
        {
            get
            {
                float[] a = Rows();
                float[] c = new float[16];
                for (int row = 0; row < 4; row++)
                {
                    for (int column = 0; column < 4; column++)
                    {
                        float minor = Minor(a, row, column);
                        c[column * 4 + row] = ((row + column) % 2 == 0 ? 1f : -1f) * minor;
                    }
                }
                float determinant = a[0] * c[0] + a[1] * c[4] + a[2] * c[8] + a[3] * c[12];
                for (int i = 0; i < 16; i++)
                {
                    c[i] = determinant == 0f ? 0f : c[i] / determinant;
                }
                return FromRows(c);
            }
        }

        // Determinant of the 3x3 that is left when row and column are struck out (a is in row order).
        private static float Minor(float[] a, int row, int column)
        {
            float[] m = new float[9];
            int n = 0;
            for (int r = 0; r < 4; r++)
            {
                if (r == row)
                {
                    continue;
                }
                for (int col = 0; col < 4; col++)
                {
                    if (col != column)
                    {
                        m[n++] = a[r * 4 + col];
                    }
                }
            }
            return m[0] * (m[4] * m[8] - m[5] * m[7]) - m[1] * (m[3] * m[8] - m[5] * m[6]) + m[2] * (m[3] * m[7] - m[4] * m[6]);
        }

        // A point, with the projective divide.
        public Vector3 MultiplyPoint(Vector3 point)
        {
            float x = m00 * point.x + m01 * point.y + m02 * point.z + m03;
            float y = m10 * point.x + m11 * point.y + m12 * point.z + m13;
            float z = m20 * point.x + m21 * point.y + m22 * point.z + m23;
            float w = m30 * point.x + m31 * point.y + m32 * point.z + m33;
            w = 1f / w;
            return new Vector3(x * w, y * w, z * w);
        }

        // A point through the rotation, scale and move only.
        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            return new Vector3(
                m00 * point.x + m01 * point.y + m02 * point.z + m03,
                m10 * point.x + m11 * point.y + m12 * point.z + m13,
                m20 * point.x + m21 * point.y + m22 * point.z + m23);
        }

        // A direction: no move.
        public Vector3 MultiplyVector(Vector3 vector)
        {
            return new Vector3(
                m00 * vector.x + m01 * vector.y + m02 * vector.z,
                m10 * vector.x + m11 * vector.y + m12 * vector.z,
                m20 * vector.x + m21 * vector.y + m22 * vector.z);
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            float[] x = a.Rows(), y = b.Rows(), result = new float[16];
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    result[row * 4 + column] = x[row * 4] * y[column] + x[row * 4 + 1] * y[4 + column]
                        + x[row * 4 + 2] * y[8 + column] + x[row * 4 + 3] * y[12 + column];
                }
            }
            return FromRows(result);
        }

        public bool Equals(Matrix4x4 other)
        {
            return Rows().SequenceEqual(other.Rows());
        }

        public override bool Equals(object other) { return other is Matrix4x4 && Equals((Matrix4x4)other); }

        public override int GetHashCode()
        {
            int hash = 0;
            foreach (float e in Rows())
            {
                hash = hash * 31 + e.GetHashCode();
            }
            return hash;
        }
    }
}
