/*
 * Tests for the helper utilities: the cached screen-resolution list, rounded vector keys,
 * world-rect overlap, arc-length path interpolation, Bezier length and sampling, gizmo and debug
 * line drawing, and scalar curve and index-wrap helpers. Each test feeds hand-picked inputs and
 * checks exact or near results. Screen.resolutions is overwritten and restored, and the Gizmos and
 * Debug line recorders are cleared before they are counted. Near compares vectors within 1e-4, so
 * float drift in curve evaluation doesn't fail a test.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Galnefen.Tests
{
    public class HelperTests : ToolboxTest
    {
        [Fact]
        public void ScreenResolutionsLoseDuplicatesAreSortedByPixelsAndRefreshRateAndAreComputedOnce()
        {
            Resolution R(int width, int height, int rate) => new Resolution { width = width, height = height, refreshRate = rate };
            Resolution[] original = Screen.resolutions;
            try
            {
                // The input is out of order and holds 800x600@75 twice. The expected result drops
                // the duplicate and orders by width times height first (480000 < 921600 <
                // 2073600), then by refresh rate within equal sizes (60 before 75).
                Screen.resolutions = new[] { R(1920, 1080, 60), R(800, 600, 75), R(1280, 720, 144), R(800, 600, 60), R(800, 600, 75) };
                Resolution[] sorted = VoScreen.resolutions;
                Assert.Equal(new[] { "800x600@60", "800x600@75", "1280x720@144", "1920x1080@60" },
                    sorted.Select(r => $"{r.width}x{r.height}@{r.refreshRate}"));
                // Screen.resolutions is replaced after the first read, yet Assert.Same expects the
                // very same array instance back, so VoScreen computes its list once and keeps it.
                Screen.resolutions = new[] { R(640, 480, 60) };
                Assert.Same(sorted, VoScreen.resolutions);
            }
            finally { Screen.resolutions = original; }
        }

        [Fact]
        public void HashVectorsAreEqualWhenTheirScaledCoordinatesRoundAlike()
        {
            // With the default scale, 1.0004 and 1.0001 give the same key while 1.0006 and 1 do
            // not. This fits coordinates scaled by 1000 and rounded: 1000.4 and 1000.1 both become
            // 1000, while 1000.6 becomes 1001.
            Assert.True(new HashVector(new Vector2(1.0004f, 2)) == new HashVector(new Vector2(1.0001f, 2)));
            Assert.True(new HashVector(new Vector2(1.0006f, 2)) != new HashVector(new Vector2(1, 2)));
            Assert.True(new HashVector(new Vector2(1, 2)) != new HashVector(new Vector2(2, 1)));
            // With a second argument of 0.1 the step is one hundredth: 1.004 gives 100.4, which
            // rounds to 100 like 1. Likewise 10 at 0.1 gives 1000, matching the default key of 1.
            Assert.True(new HashVector(new Vector2(1.004f, 0), 0.1f) == new HashVector(new Vector2(1, 0), 0.1f));
            Assert.False(new HashVector(new Vector2(1.004f, 0)) == new HashVector(new Vector2(1, 0)));
            Assert.True(new HashVector(new Vector2(1, 0)) == new HashVector(new Vector2(10, 0), 0.1f));
            // Equals also takes a raw Vector2 and rounds it with the receiver's own scale, so the
            // same vector matches at 0.1 but not at the default. Null never matches.
            Assert.True(new HashVector(new Vector2(1, 0), 0.1f).Equals(new Vector2(1.004f, 0)));
            Assert.False(new HashVector(new Vector2(1, 0)).Equals(new Vector2(1.004f, 0)));
            Assert.False(new HashVector(new Vector2(0, 0)).Equals(null));
            // The set keeps one element because keys that compare equal also hash alike.
            var set = new HashSet<HashVector> { new HashVector(new Vector2(1.0004f, 2)), new HashVector(new Vector2(1.0001f, 2)) };
            Assert.Single(set);
            // These two round to different pairs whose tuple hash codes collide.
            Assert.Equal(new HashVector(new Vector2(0, 0.033f)).GetHashCode(), new HashVector(new Vector2(0.001f, 0)).GetHashCode());
            // A shared hash code alone does not make two keys equal; equality still compares the
            // rounded coordinates.
            Assert.True(new HashVector(new Vector2(0, 0.033f)) != new HashVector(new Vector2(0.001f, 0)));
            Assert.False(new HashVector(new Vector2(0, 0.033f)).Equals(new Vector2(0.001f, 0)));
        }

        [Fact]
        public void RectTransformsOverlapOnlyWhenTheirWorldRectsShareArea()
        {
            // Sets the world corners directly, so GetWorldRect and the overlap check can be tested
            // without any layout pass.
            RectTransform Rt(float x0, float y0, float x1, float y1)
            {
                var rt = Add<RectTransform>(null, "rect");
                rt.worldMin = new Vector3(x0, y0, 0);
                rt.worldMax = new Vector3(x1, y1, 0);
                return rt;
            }
            RectTransform a = Rt(0, 0, 10, 10);
            Rect rect = VoHelpUI.GetWorldRect(a);
            Assert.Equal((0f, 0f, 10f, 10f), (rect.xMin, rect.yMin, rect.xMax, rect.yMax));
            Assert.True(VoHelpUI.DoRectTransformsOverlap(a, Rt(5, 5, 15, 15)));
            // Rects that only touch along an edge (x = 10) or are separated by a gap don't count;
            // only shared area counts as overlap.
            Assert.False(VoHelpUI.DoRectTransformsOverlap(a, Rt(10, 0, 20, 10)));
            Assert.False(VoHelpUI.DoRectTransformsOverlap(a, Rt(0, 11, 10, 20)));
        }

        private static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");
        }

        private static Vector3 V(float x, float y = 0) => new Vector3(x, y, 0);

        [Fact]
        public void LerpPathWalksByArcLength()
        {
            // The path runs 2 units along x, then 3 along y, 5 in total, and t is a fraction of
            // that length. So 0.2 is 1 unit and gives (1,0), while 0.5 is 2.5 units, 0.5 past the
            // corner, and gives (2,0.5).
            var path = new List<Vector3> { V(0), V(2), V(2, 3) };
            Near(V(0), VoHelp3D.LerpPath(path, 0));
            Near(V(1), VoHelp3D.LerpPath(path, 0.2f));
            Near(V(2, 0.5f), VoHelp3D.LerpPath(path, 0.5f));
            Near(V(2, 3), VoHelp3D.LerpPath(path, 1));
            // The zero-length first segment adds no length, so half of the 4 units lands at (2,0).
            Near(V(2), VoHelp3D.LerpPath(new List<Vector3> { V(0), V(0), V(4) }, 0.5f));
        }

        [Fact]
        public void BezierChainsAreMeasuredAndSampledCurveByCurve()
        {
            // Seven evenly spaced collinear points form two cubic curves that share point 3
            // (points 0–3 and 3–6). Each is 3 long, 6 in total.
            var straight = Enumerable.Range(0, 7).Select(i => V(i)).ToList();
            Assert.Equal(6f, VoHelp3D.GetBezierLength(straight.ToArray()), 4);
            List<Vector3> path = VoHelp3D.GetBezierPath(straight, 20);
            // With 20 steps per curve, two curves give 40 segments and 41 points, because the
            // shared joint appears once. Index 20 is that joint at x = 3.
            Assert.Equal(41, path.Count);
            Near(V(0), path[0]);
            Near(V(3), path[20]);
            Near(V(6), path[40]);

            var bent = new List<Vector3> { V(0), V(0, 100), V(100, 100), V(100) };
            List<Vector3> fine = VoHelp3D.GetBezierPath(bent, 2000);
            float sampled = 0;
            for (int i = 1; i < fine.Count; i++) sampled += (fine[i] - fine[i - 1]).magnitude;
            // The measured length of the bent curve must land within 1% of the length of a
            // polyline sampled with 2000 steps.
            Assert.InRange(VoHelp3D.GetBezierLength(bent.ToArray()), sampled * 0.99f, sampled * 1.01f);
            // At t = 0.5 the cubic weights are 1/8, 3/8, 3/8 and 1/8. That gives x =
            // (0+0+300+100)/8 = 50 and y = (0+300+300+0)/8 = 75.
            Near(V(50, 75), VoHelp3D.EvalBezier(0.5f, bent[0], bent[1], bent[2], bent[3]));
        }

        [Fact]
        public void PathsAndCurvesAreDrawnOpenOrLoopedThroughGizmosAndDebug()
        {
            var curve = new List<Vector3> { V(0), V(1), V(2), V(3) };
            var red = new Color(1, 0, 0);
            // Both recorders accumulate across calls, so they are emptied before lines are
            // counted.
            Gizmos.drawnLines.Clear();
            Debug.drawnLines.Clear();

            // A 4-point curve at resolution 2 yields 2 segments; the second runs from the t = 0.5
            // point (1.5,0) to the end.
            VoHelp3D.DrawBezierGizmos(curve, resolution: 2);
            Assert.Equal(2, Gizmos.drawnLines.Count);
            Near(V(1.5f), Gizmos.drawnLines[1].from);
            Near(V(3), Gizmos.drawnLines[1].to);

            Gizmos.drawnLines.Clear();
            // Called with defaults, the path is closed: 3 points give 3 lines, the last running
            // from (1,1) back to the start.
            VoHelp3D.DrawPathGizmos(new List<Vector3> { V(0), V(1), V(1, 1) });
            Assert.Equal(3, Gizmos.drawnLines.Count);
            Near(V(1, 1), Gizmos.drawnLines[2].from);
            Near(V(0), Gizmos.drawnLines[2].to);

            // With looped: true, the 2 curve segments get a third line that ends back at the first
            // point.
            VoHelp3D.DrawBezierDebug(curve, red, 1, looped: true, resolution: 2);
            Assert.Equal(3, Debug.drawnLines.Count);
            Near(V(0), Debug.drawnLines[2].end);
            Debug.drawnLines.Clear();
            // With looped: false, the same 3-point path yields only 2 lines, and the given color
            // reaches the recorded line.
            VoHelp3D.DrawPathDebug(new List<Vector3> { V(0), V(1), V(1, 1) }, red, 0, looped: false);
            Assert.Equal(2, Debug.drawnLines.Count);
            Assert.Equal(1f, Debug.drawnLines[0].color.r);
            Near(V(1, 1), Debug.drawnLines[1].end);
        }

        [Fact]
        public void NumericHelpersEvaluateCurvesCompareWithinToleranceAndWrapIndices()
        {
            // At t = 0.25 only the last weight t³ = 1/64 is non-zero, so 64/64 = 1. Control values
            // 0, 1, 2, 3 are evenly spaced, so the curve is linear and t = 0.5 gives 1.5. The
            // third case isolates the 3(1−t)²t weight.
            Assert.Equal(1f, VoHelp.EvalBezier(0.25f, 0, 0, 0, 64), 4);
            Assert.Equal(1.5f, VoHelp.EvalBezier(0.5f, 0, 1, 2, 3), 4);
            Assert.Equal(3f * 0.75f * 0.75f * 0.25f, VoHelp.EvalBezier(0.25f, 0, 1, 0, 0), 4);
            // The tolerance bound itself counts as close: a gap of exactly 0.5 passes and 0.6 does
            // not.
            Assert.True(VoHelp.IsClose(1, 1.5f, 0.5f));
            Assert.False(VoHelp.IsClose(1, 1.6f, 0.5f));
            // WrapCount maps any integer into 0..count−1 like a positive modulo: −1→4, 5→0, −6→4,
            // 7→2, and 3 stays 3.
            Assert.Equal(new[] { 4, 0, 4, 2, 3 }, new[] { VoHelp.WrapCount(-1, 5), VoHelp.WrapCount(5, 5), VoHelp.WrapCount(-6, 5), VoHelp.WrapCount(7, 5), VoHelp.WrapCount(3, 5) });
        }
    }
}
