/*
 * Exposes the display's resolutions with duplicates removed and sorted from smallest to largest,
 * computing the array once on first access and returning the same cached array afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Galnefen {

	public static class VoScreen {

		private static Resolution[] cache;

		public static Resolution[] resolutions {
			get {
				if (cache == null) {
					HashSet<Resolution> set = new HashSet<Resolution>(new ResolutionComparer());
					// set.Add returns false for a width, height and refresh-rate triple it has
					// already seen, so Where keeps only the first of each. The sort key is pixel
					// count plus refresh rate, for example 1920×1080 at 60 Hz gives 2073660.
					cache = Screen.resolutions
						.Where(resolution => set.Add(resolution))
						.OrderBy(x => x.width * x.height + x.refreshRate)
						.ToArray();
				}
				return cache;
			}
		}

		private class ResolutionComparer : IEqualityComparer<Resolution> {

			public bool Equals(Resolution x, Resolution y) {
				return x.width == y.width && x.height == y.height && x.refreshRate == y.refreshRate;
			}

			public int GetHashCode(Resolution obj) {
				return (obj.width * 397 ^ obj.height) * 397 ^ obj.refreshRate;
			}
		}
	}
}
