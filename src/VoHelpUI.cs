/*
 * Tests whether two UI RectTransforms overlap by turning each into a world-space Rect from its
 * corners and comparing only x and y.
 */
using UnityEngine;

namespace Galnefen {
    public static class VoHelpUI {
        public static bool DoRectTransformsOverlap(RectTransform rt1, RectTransform rt2) {
            return GetWorldRect(rt1).Overlaps(GetWorldRect(rt2));
        }

        public static Rect GetWorldRect(RectTransform rt) {
            Vector3[] corners = new Vector3[4];
            // Unity fills the corners in the order bottom-left, top-left, top-right, bottom-right,
            // so indices 0 and 2 are the opposite corners.
            rt.GetWorldCorners(corners);

            Vector3 bottomLeft = corners[0];
            Vector3 topRight = corners[2];

            return Rect.MinMaxRect(bottomLeft.x, bottomLeft.y, topRight.x, topRight.y);
        }
    }
}
