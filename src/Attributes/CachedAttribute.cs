/*
 * Marks a field or class with a CacheMode that is kept read-only on the attribute, defaulting to
 * IncludeChildren.
 */
using System;
using UnityEngine;

namespace Galnefen.Attributes {
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Class)]
	public class CachedAttribute : PropertyAttribute {
		public readonly CacheMode mode;

		/// <summary>
		/// A bare [Cached] binds to this parameterless constructor, and it gives the same mode as
		/// the optional-parameter constructor's default.
		/// </summary>
		public CachedAttribute() {
			mode = CacheMode.IncludeChildren;
		}

		public CachedAttribute(CacheMode mode = CacheMode.IncludeChildren) {
			this.mode = mode;
		}
	}
}
