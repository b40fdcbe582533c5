/*
 * Numeric helpers: closeness within a tolerance, one coordinate of a cubic Bezier curve, and an
 * index wrapped into a count.
 */
namespace Galnefen {

	public static class VoHelp {

		public static bool IsClose(float a, float b, float tolerance) {
			return UnityEngine.Mathf.Abs(a - b) <= tolerance;
		}

		// p : position along the curve, p0 to p3 : control values
		public static float EvalBezier(float p, float p0, float p1, float p2, float p3) {
			float q = 1 - p;
			return q * q * q * p0 + 3 * q * q * p * p1 + 3 * q * p * p * p2 + p * p * p * p3;
		}

		// Wraps any index into 0..count-1, negative ones included
		public static int WrapCount(int index, int count) {
			return ((index % count) + count) % count;
		}
	}
}
