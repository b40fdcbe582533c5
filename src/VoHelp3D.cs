/*
 * Geometry helpers for 3D polylines and chains of cubic Bezier curves. LerpPath finds the point at
 * a given fraction of a polyline's length. GetBezierLength estimates a chain's length by adaptive
 * subdivision. GetBezierPath samples a chain into a polyline, which the Draw methods pass on to
 * the line-drawing helpers. A chain is a flat list in which each curve uses four points and
 * consecutive curves share an end point, so curves start at indices 0, 3, 6 and so on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Galnefen {

	public static class VoHelp3D {

		#region LerpPath

		/// <summary>
		/// Walks the polyline by arc length, not by point index. An empty path throws, and a
		/// one-point path returns that point for any p.
		/// </summary>
		public static Vector3 LerpPath(List<Vector3> path, float p) {
			if (p == 0) {
				return path[0];
			}

			float pathLength = 0;
			// Entry i-1 holds the length of the segment that ends at point i, so there is one
			// entry fewer than there are points.
			float[] cachedLengths = new float[path.Count - 1];
			for (int i = 1; i < path.Count; i++) {
				cachedLengths[i-1] = (path[i] - path[i-1]).magnitude;
				pathLength += cachedLengths[i-1];
			}

			// Example: segment lengths 2 and 3 give a total of 5. With p = 0.5 the remainder is
			// 2.5; segment 0 is not longer than 2.5, so the remainder drops to 0.5, and segment 1
			// gives n = 0.5 / 3 ≈ 0.167 along it.
			float remainder = pathLength * p;
			for (int i = 0; i < path.Count - 1; i++) {
				// The strict comparison skips zero-length segments, so n never divides by zero.
				if (cachedLengths[i] > remainder) {
					float n = remainder / cachedLengths[i];
					return Vector3.Lerp(path[i], path[i + 1], n);
				}
				remainder -= cachedLengths[i];
			}

			// Reached when p >= 1, where the remainder is never smaller than a segment, so the
			// last point is returned.
			return path[path.Count - 1];
		}

		#endregion

		#region Bezier

		// (スプライン) 曲線の長さを求める
		public static float GetBezierLength(Vector3[] points) {
			float length = 0;
			// Steps by 3 because each curve's last point is the next curve's first point.
			for (int i = 0; i < points.Length; i += 3) {

				// Stops once fewer than four points remain from i. For example, 7 points give
				// curves at 0 and 3, and the loop ends at i = 6.
				if (points.Length < i + 4) {
					break;
				}

				// The three legs of the control polygon, each turned into a unit direction below.
				// The polygon's total length is always at least the curve's length.
				Vector3 normal1 = points[i] - points[i + 1];
				Vector3 normal2 = points[i + 2] - points[i + 1];
				Vector3 normal3 = new Vector3();
				Vector3 normal4 = points[i + 3] - points[i + 2];

				float length1 = normal1.magnitude;
				float length2 = normal2.magnitude;
				float length3 = normal4.magnitude;

				if (length1 > 0) {
					normal1 /= length1;
				}
				if (length2 > 0) {
					normal2 /= length2;
				}
				if (length3 > 0) {
					normal4 /= length3;
				}
				normal3 = -normal2;

				// Each term is |cos| of the angle at an inner control point. A straight, evenly
				// directed polygon gives 1 + 1 = 2, and sharp bends lower it toward 0.
				float dot = Mathf.Abs(Vector3.Dot(normal1, normal2)) + Mathf.Abs(Vector3.Dot(normal3, normal4));
				// The threshold grows from 16 when straight to 32 when bent. Short polygons are
				// accepted as they are, and bent ones are allowed to be longer before splitting.
				float rough = (4.0f - dot) * 8.0f;
				if (dot > 1.98f || (length1 + length2 + length3) < rough) {
					length += (length1 + length2 + length3);
				} else {
					// Splits the curve at t = 0.5 by repeated midpoints, giving two 4-point curves
					// that trace the same shape and share the middle point.
					Vector3[] leftPoints = new Vector3[4];
					Vector3[] rightPoints = new Vector3[4];

					leftPoints[0] = points[i];
					leftPoints[1] = (points[i] + points[i + 1]) * 0.5f;
					Vector3 mid = (points[i + 1] + points[i + 2]) * 0.5f;
					leftPoints[2] = (leftPoints[1] + mid) * 0.5f;

					rightPoints[3] = points[i + 3];
					rightPoints[2] = (points[i + 2] + points[i + 3]) * 0.5f;
					rightPoints[1] = (rightPoints[2] + mid) * 0.5f;
					rightPoints[0] = (rightPoints[1] + leftPoints[2]) * 0.5f;

					leftPoints[3] = rightPoints[0];

					// Each half holds exactly four points, so the recursive call measures one
					// curve each. The recursion ends once pieces are short or straight enough.
					length += (GetBezierLength(leftPoints) + GetBezierLength(rightPoints));
				}
			}
			return length;
		}

		// (スプライン) 曲線上の1点を求める
		// p : 位置
		// p0, p1, p2, p3 : 制御点
		public static Vector3 EvalBezier(float p, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3) {
			float x = VoHelp.EvalBezier(p, p0.x, p1.x, p2.x, p3.x);
			float y = VoHelp.EvalBezier(p, p0.y, p1.y, p2.y, p3.y);
			float z = VoHelp.EvalBezier(p, p0.z, p1.z, p2.z, p3.z);

			return new Vector3(x, y, z);
		}

		/// <summary>
		/// Returns 1 + resolution × curveCount points. For example, 7 points at resolution 20 give
		/// 41 points.
		/// </summary>
		public static List<Vector3> GetBezierPath(List<Vector3> points, int resolution) {
			List<Vector3> path = new List<Vector3>();
			for (int i = 0; i < points.Count; i += 3) {
				if (points.Count < i + 4) {
					break;
				}

				// Only the very first curve adds its t = 0 point, because each later curve's start
				// equals the previous curve's t = 1 sample.
				if (i == 0) {
					path.Add(VoHelp3D.EvalBezier(0f, points[i+0],points[i+1],points[i+2],points[i+3]));
				}

				// Samples t = 1/resolution up to 1. A resolution of 0 or less adds nothing beyond
				// the start point.
				for (float j = 1f; j <= resolution; j++) {
					float p = j / resolution;
					path.Add(VoHelp3D.EvalBezier(p, points[i], points[i + 1], points[i + 2], points[i + 3]));
				}
			}
			return path;
		}
 
		/// <summary>
		/// Defaults looped to false, unlike DrawPathGizmos, so the end of an open curve is not
		/// joined back to its start.
		/// </summary>
		public static void DrawBezierGizmos(List<Vector3> points, bool looped = false, int resolution = 20) {
			var path = GetBezierPath(points, resolution);
			DrawPathGizmos(path, looped);
		}

		public static void DrawBezierDebug(List<Vector3> points, Color color, float duration = 0, bool looped = false, int resolution = 20) {
			var path = GetBezierPath(points, resolution);
			DrawPathDebug(path, color, duration, looped);
		}

		#endregion

		#region Gizmos/Debug

		public static void DrawPathGizmos(List<Vector3> path, bool looped = true) {
			// When looped there is one extra segment, from the last point to the index that
			// WrapCount returns for path.Count. An empty open path gives -1 and draws nothing.
			int lineCount = looped ? path.Count : path.Count - 1;
			for (int i = 0; i < lineCount; i++) {
				Gizmos.DrawLine(path[i], path[VoHelp.WrapCount(i + 1, path.Count)]);
			}
		}

		public static void DrawPathDebug(List<Vector3> path, Color color, float duration = 0, bool looped = true) {
			int lineCount = looped ? path.Count : path.Count - 1;
			for (int i = 0; i < lineCount; i++) {
				Debug.DrawLine(path[i], path[VoHelp.WrapCount(i + 1, path.Count)], color, duration);
			}
		}

		#endregion
	}
}
