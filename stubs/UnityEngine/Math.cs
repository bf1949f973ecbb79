// A stand-in for the Unity engine, not the engine: the vectors, rotations, bounds and Mathf members
// that PositionInFOV and its host call, in the engine's left-handed, y-up, z-forward axes. The math
// is handed on to System.Numerics.
using System;
using System.Linq;
using N = System.Numerics;

namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}
		internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) {}
		internal N.Vector3 n => new N.Vector3(x, y, z);

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 up => new Vector3(0, 1, 0);
		public float magnitude => n.Length();

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.n + b.n);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.n - b.n);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.n * d);
		// Equal when less than 1e-5 apart.
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public override bool Equals(object other) => other is Vector3 v && this == v;
		public override int GetHashCode() => n.GetHashCode();
		public override string ToString() => $"({x:F3}, {y:F3}, {z:F3})";

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => new Vector3(N.Vector3.Lerp(a.n, b.n, Math.Clamp(t, 0, 1)));
	}

	public struct Quaternion {
		internal N.Quaternion q;

		internal Quaternion(N.Quaternion q) {
			this.q = q;
		}

		public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

		// Turns z degrees about Z, then x about X, then y about Y.
		public static Quaternion Euler(Vector3 degrees) {
			return new Quaternion(N.Quaternion.CreateFromYawPitchRoll(degrees.y * Mathf.Deg2Rad, degrees.x * Mathf.Deg2Rad, degrees.z * Mathf.Deg2Rad));
		}
		// Maps (0,0,1) to forward and keeps up as close to upwards as it can.
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
			N.Vector3 f = N.Vector3.Normalize(forward.n);
			N.Vector3 right = N.Vector3.Normalize(N.Vector3.Cross(upwards.n, f));
			N.Vector3 up = N.Vector3.Cross(f, right);
			// System.Numerics' matrix rows are the images of the axes.
			return new Quaternion(N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(right.X, right.Y, right.Z, 0, up.X, up.Y, up.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1)));
		}
		// Degrees between two rotations: 2 acos(|dot|), computed as 4 atan2(|a - b|, |a + b|) (b on a's
		// side), which stays exact for nearly equal rotations where acos would not.
		public static float Angle(Quaternion a, Quaternion b) {
			N.Quaternion near = N.Quaternion.Dot(a.q, b.q) < 0 ? N.Quaternion.Negate(b.q) : b.q;
			return 4 * MathF.Atan2((a.q - near).Length(), (a.q + near).Length()) / Mathf.Deg2Rad;
		}
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
			return new Quaternion(N.Quaternion.Normalize(N.Quaternion.Slerp(a.q, b.q, Math.Clamp(t, 0, 1))));
		}

		// The Hamilton product: b is applied first.
		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);
		public static Vector3 operator *(Quaternion rotation, Vector3 v) => new Vector3(N.Vector3.Transform(v.n, rotation.q));
		// Equal when their dot product is above 1 - 1e-6.
		public static bool operator ==(Quaternion a, Quaternion b) => N.Quaternion.Dot(a.q, b.q) > 1 - 1e-6f;
		public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
		public override bool Equals(object other) => other is Quaternion r && this == r;
		public override int GetHashCode() => q.GetHashCode();
		public override string ToString() => $"({q.X:F3}, {q.Y:F3}, {q.Z:F3}, {q.W:F3})";
	}

	public struct Bounds {
		public Vector3 center, size;

		public Bounds(Vector3 center, Vector3 size) {
			this.center = center;
			this.size = size;
		}
		public Vector3 min => center - size * .5f;
		public Vector3 max => center + size * .5f;
		public void Encapsulate(Vector3 point) {
			N.Vector3 low = N.Vector3.Min(min.n, point.n), high = N.Vector3.Max(max.n, point.n);
			center = new Vector3((low + high) * .5f);
			size = new Vector3(high - low);
		}
	}

	public static class Mathf {
		public const float Deg2Rad = MathF.PI / 180;
		public static float Tan(float radians) => MathF.Tan(radians);
		public static float Max(params float[] values) => values.Max();
	}
}
