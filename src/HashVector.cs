/*
 * Wraps a 2D position whose hash code and equality come from its coordinates multiplied by 1000
 * and by hashScale, then rounded to integers. Positions that round to the same integer pair
 * therefore count as equal and hash alike, which suits them for use as dictionary keys or set
 * members.
 */
using System;
using UnityEngine;

namespace Galnefen {

	public struct HashVector {

		public Vector2 vector;
		public float hashScale;

		public HashVector(float hashScale = 1f) {
			vector = Vector2.zero;
			this.hashScale = hashScale;
		}

		public HashVector(Vector2 vector, float hashScale = 1f) {
			this.vector = vector;
			this.hashScale = hashScale;
		}

		public override string ToString() {
			return string.Format("({0}, {1} / {2})", Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y), GetHashCode());
		}

		/// <summary>
		/// Compares the rounded integer pairs, and each side uses its own hashScale when rounding.
		/// </summary>
		public static bool operator ==(HashVector a, HashVector b) {
			return Mathf.RoundToInt(a.vector.x * 1000f * a.hashScale) == Mathf.RoundToInt(b.vector.x * 1000f * b.hashScale)
				&& Mathf.RoundToInt(a.vector.y * 1000f * a.hashScale) == Mathf.RoundToInt(b.vector.y * 1000f * b.hashScale);
		}

		public static bool operator !=(HashVector a, HashVector b) {
			return !(a == b);
		}

		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}

			if (obj is HashVector) {
				return this == (HashVector)obj;
			}

			// A Vector2 is rounded with this instance's hashScale before comparing.
			return obj is Vector2 && this == new HashVector((Vector2)obj, hashScale);
		}

		public override int GetHashCode() {
			return GetHashCode(vector, hashScale);
		}

		public static int GetHashCode(Vector2 position, float hashScale = 1f) {
			// Example: x = 0.0012 at scale 1 gives RoundToInt(1.2) = 1, so x values that differ by
			// less than about 0.0005 collapse to the same integer. The added int.MaxValue / 2 is
			// applied alike to both coordinates.
			int x = Mathf.RoundToInt(position.x * 1000f * hashScale) + int.MaxValue / 2;
			int y = Mathf.RoundToInt(position.y * 1000f * hashScale) + int.MaxValue / 2;
			return Tuple.Create(x, y).GetHashCode();
		}
	}
}
