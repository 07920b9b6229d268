// Replaces the in-house framework's math types (DALTETEC.Math): a vector, quaternion and matrix
// that convert to and from the engine's, and a few constants.
using UnityEngine;

namespace DALTETEC.Math
{
	public struct DALTETECVector3
	{
		public float x, y, z;
		public DALTETECVector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static DALTETECVector3 zero { get { return new DALTETECVector3(0, 0, 0); } }
		public static DALTETECVector3 up { get { return new DALTETECVector3(0, 1, 0); } }
		public static DALTETECVector3 down { get { return new DALTETECVector3(0, -1, 0); } }
		public static DALTETECVector3 forward { get { return new DALTETECVector3(0, 0, 1); } }
		public void Normalize() { this = ((Vector3)this).normalized; }
		public void IncrementBy(DALTETECVector3 v) { x += v.x; y += v.y; z += v.z; }
		public static float Dot(DALTETECVector3 a, DALTETECVector3 b) { return Vector3.Dot(a, b); }
		public static DALTETECVector3 Cross(DALTETECVector3 a, DALTETECVector3 b) { return Vector3.Cross(a, b); }
		/// <summary>In degrees.</summary>
		public static float Angle(DALTETECVector3 from, DALTETECVector3 to) { return Vector3.Angle(from, to); }
		public static DALTETECVector3 Lerp(DALTETECVector3 from, DALTETECVector3 to, float t) { return Vector3.Lerp(from, to, t); }
		public static DALTETECVector3 operator +(DALTETECVector3 a, DALTETECVector3 b) { return new DALTETECVector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static DALTETECVector3 operator -(DALTETECVector3 a, DALTETECVector3 b) { return new DALTETECVector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static DALTETECVector3 operator *(DALTETECVector3 a, float d) { return new DALTETECVector3(a.x * d, a.y * d, a.z * d); }
		public static DALTETECVector3 operator *(float d, DALTETECVector3 a) { return a * d; }
		public static implicit operator Vector3(DALTETECVector3 v) { return new Vector3(v.x, v.y, v.z); }
		public static implicit operator DALTETECVector3(Vector3 v) { return new DALTETECVector3(v.x, v.y, v.z); }
	}

	public struct DALTETECQuaternion
	{
		Quaternion q;
		public static DALTETECQuaternion identity { get { return new DALTETECQuaternion { q = Quaternion.identity }; } }
		/// <summary>angle in degrees.</summary>
		public static DALTETECQuaternion AngleAxis(float angle, DALTETECVector3 axis)
		{
			return new DALTETECQuaternion { q = Quaternion.AngleAxis(angle, axis) };
		}
		public static DALTETECVector3 operator *(DALTETECQuaternion r, DALTETECVector3 v) { return r.q * (Vector3)v; }
	}

	/// <summary>A translation, rotation and scale, as the UI texts take it.</summary>
	public struct DALTETECMatrix4x4
	{
		public DALTETECVector3 translation;
		public DALTETECQuaternion rotation;
		public DALTETECVector3 scale;
		public static DALTETECMatrix4x4 identity { get { return TRS(DALTETECVector3.zero, DALTETECQuaternion.identity, new DALTETECVector3(1, 1, 1)); } }
		public static DALTETECMatrix4x4 TRS(DALTETECVector3 pos, DALTETECQuaternion q, DALTETECVector3 s)
		{
			return new DALTETECMatrix4x4 { translation = pos, rotation = q, scale = s };
		}
	}

	public static class DALTETECMath
	{
		public const float Epsilon = 1E-06f;
		public const float SqrEpsilon = 1E-12f;
		public const float ToDegrees = 57.29578f;
		public static float Abs(float f) { return System.Math.Abs(f); }
		public static float Sqrt(float f) { return (float)System.Math.Sqrt(f); }
		public static float Max(float a, float b) { return System.Math.Max(a, b); }
	}
}
