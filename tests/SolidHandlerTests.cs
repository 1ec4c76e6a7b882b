/*
 * Checks the solid helpers by the bounds and centroids of what they build from a 10 by 10 square,
 * a raised triangle and a radius-10 circle. It also pins the exact text of a solid measurement and
 * of a polyline hash. Bad inputs are expected to give false or null rather than throw.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace Entity_Functions.Tests
{
    public class SolidHandlerTests : DatabaseTest
    {
        private static readonly Point2d[] Square = { new Point2d(0, 0), new Point2d(10, 0), new Point2d(10, 10), new Point2d(0, 10) };

        /// <summary>
        /// The polyline through the points, with the bulge on its first vertex only.
        /// </summary>
        private static Polyline NewPolyline(Point2d[] points, double firstBulge, bool closed)
        {
            var polyline = new Polyline();
            for (int i = 0; i < points.Length; i++)
            {
                polyline.AddVertexAt(i, points[i], i == 0 ? firstBulge : 0, 0, 0);
            }
            polyline.Closed = closed;
            return polyline;
        }

        private static void AssertBounds(Point3d min, Point3d max, Solid3d solid)
        {
            AssertNear(min, solid.Bounds.Value.MinPoint);
            AssertNear(max, solid.Bounds.Value.MaxPoint);
        }

        // Clockwise seen from above: the region turns it so that the solid still rises.
        private static Solid3d Triangle() =>
            Solid_Handler.CreateSolidFromPoints(4, new[] { new Point3d(0, 0, 2), new Point3d(0, 3, 2), new Point3d(6, 0, 2) });

        [Fact]
        public void CreateSolidFromPoints_WithBulges_ExtrudesTheArcedOutline()
        {
            var points = Square.Select((p, i) => Tuple.Create(p, i == 0 ? 1.0 : 0)).ToList();
            // Bulge 1 sweeps 4·atan(1), a half circle, here of radius 5 bulging below the first
            // side, hence y down to -5; height 5 gives z 0 to 5.
            AssertBounds(new Point3d(0, -5, 0), new Point3d(10, 10, 5), Solid_Handler.CreateSolidFromPoints(5, points));

            Assert.Null(Solid_Handler.CreateSolidFromPoints(5, points.Take(2).ToList()));
        }

        [Fact]
        public void CreateSolidFromPoints_With3dPoints_ExtrudesFromTheirPlane()
        {
            Solid3d solid = Triangle();
            // The triangle lies at z 2 and rises 4 to z 6 even though its points run clockwise.
            // Its centroid sits over the triangle's own centroid (2, 1), at mid height 4.
            AssertBounds(new Point3d(0, 0, 2), new Point3d(6, 3, 6), solid);
            AssertNear(new Point3d(2, 1, 4), solid.MassProperties.Centroid);

            // Collinear points enclose no area, so no solid is expected.
            Assert.Null(Solid_Handler.CreateSolidFromPoints(4, new[] { new Point3d(0, 0, 0), new Point3d(1, 1, 0), new Point3d(2, 2, 0) }));
        }

        [Fact]
        public void SolidInsert_AddsAMovedCopyAndKeepsTheOriginal()
        {
            Solid3d solid = Triangle();

            Assert.True(Solid_Handler.SolidInsert(solid, Matrix3d.Displacement(new Vector3d(10, 0, 0))));

            // Model space holds only the moved copy; the original solid is never inserted.
            AssertBounds(new Point3d(10, 0, 2), new Point3d(16, 3, 6), Open<Solid3d>(ModelSpace(db).Single()));
            AssertBounds(new Point3d(0, 0, 2), new Point3d(6, 3, 6), solid);
            Assert.False(Solid_Handler.SolidInsert(null, Matrix3d.Displacement(new Vector3d(10, 0, 0))));
        }

        [Fact]
        public void TryCreateCylinder_ExtrudesTheCircleWithOrWithoutTaper()
        {
            var circle = new Circle(new Point3d(0, 0, 0), new Vector3d(0, 0, 1), 10);

            Assert.True(Solid_Handler.TryCreateCylinder(circle, 20, 0, out Solid3d cylinder));
            AssertBounds(new Point3d(-10, -10, 0), new Point3d(10, 10, 20), cylinder);
            AssertNear(new Point3d(0, 0, 10), cylinder.MassProperties.Centroid);

            // A frustum of radii 10 and 5 has its centroid at 10·275/700 above its base.
            Assert.True(Solid_Handler.TryCreateCylinder(circle, 10, Math.Atan(0.5), out Solid3d frustum));
            // A taper of atan(0.5) over height 10 insets the top by 10·0.5 = 5, giving the
            // radius-5 top; the centroid is checked to three decimals.
            Assert.Equal(3.9286, frustum.MassProperties.Centroid.Z, 3);

            Assert.False(Solid_Handler.TryCreateCylinder(null, 20, 0, out _));
            // A zero height fails, yet the out solid is still expected to be set, not null.
            Assert.False(Solid_Handler.TryCreateCylinder(circle, 0, 0, out Solid3d flat));
            Assert.NotNull(flat);
        }

        [Fact]
        public void TryCreateExtrude_ExtrudesClosedPolylinesOnly()
        {
            Assert.True(Solid_Handler.TryCreateExtrude(NewPolyline(Square, 1, true), 5, 0, out Solid3d solid));
            // This is the same bulged square as in the CreateSolidFromPoints test, so it has the
            // same bounds.
            AssertBounds(new Point3d(0, -5, 0), new Point3d(10, 10, 5), solid);

            Assert.False(Solid_Handler.TryCreateExtrude(NewPolyline(Square, 1, false), 5, 0, out _));
            Assert.False(Solid_Handler.TryCreateExtrude(null, 5, 0, out _));
        }

        [Fact]
        public void GetSolidMeasurement_CodesSizeAndCentroidOffset()
        {
            var box = new[] { new Point2d(0, 0), new Point2d(100, 0), new Point2d(100, 50), new Point2d(0, 50) }.Select(p => Tuple.Create(p, 0.0)).ToList();
            // Each number is four zero-padded digits after its letter, with a minus in front when
            // negative. The box's corner is at the origin and its centroid at (50, 25, 10), so the
            // offsets equal the negated centroid. This box cannot tell whether they are measured
            // from the origin or from the corner.
            Assert.Equal("L0100W0050H0020X-0050Y-0025Z-0010", Entity_Handler.GetSolidMeasurement(Solid_Handler.CreateSolidFromPoints(20, box)));

            // An empty solid has no bounds, and no measurement is expected for it.
            Assert.Null(Entity_Handler.GetSolidMeasurement(new Solid3d()));
        }

        [Fact]
        public void GetPolylineHash_HashesCountLengthAndVertices()
        {
            Point2d[] points = { new Point2d(0, 0), new Point2d(3, 0), new Point2d(3, 4) };

            Assert.Equal("4541c46969900a9277b75627c154e8b4539921a6438dd3d8719de354c7b397bb", Entity_Handler.GetPolylineHash(NewPolyline(points, 0, false)));
            // A bulge of 0.5 on the first side changes the length and the vertex data, so the
            // digest is expected to change.
            Assert.NotEqual(Entity_Handler.GetPolylineHash(NewPolyline(points, 0, false)), Entity_Handler.GetPolylineHash(NewPolyline(points, 0.5, false)));
        }
    }
}
