// Stand-in for the AutoCAD .NET API, to build and run the library here.
// Curves, regions and solids with real geometry: a region is one closed loop of points, and a
// solid lies between its bottom loop and a top loop.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// A curve gives Region its outline as points from its start to its end.
    /// </summary>
    public abstract class Curve : Entity
    {
        internal const double Tolerance = 1e-6;

        internal Point3d[] Points { get; init; }

        internal virtual Point3d[] Outline() => Points;

        /// <summary>
        /// Joins the outlines in order, each starting where the last ended; null at a gap.
        /// </summary>
        internal static List<Point3d> Join(IEnumerable<Curve> curves)
        {
            var chain = new List<Point3d>();
            foreach (Point3d[] points in curves.Select(c => c.Outline()))
            {
                if (chain.Count > 0 && (points[0] - chain[^1]).Length > Tolerance)
                {
                    return null;
                }
                chain.AddRange(points.Skip(chain.Count > 0 ? 1 : 0));
            }
            return chain;
        }

        internal static Point3d At(Point2d p) => new Point3d(p.X, p.Y, 0);

        /// <summary>
        /// From p1 to p2 at z = 0: straight for bulge 0, else an arc of sweep 4·atan(bulge),
        /// counter-clockwise when bulge > 0, in chords of at most a degree, ending on p2.
        /// </summary>
        internal static Point3d[] Segment(Point2d p1, Point2d p2, double bulge)
        {
            double sweep = 4 * Math.Atan(bulge);
            int count = Math.Max(1, (int)Math.Ceiling(Math.Abs(sweep) * 180 / Math.PI));
            // The centre lies left of the chord, (1 - b²) / 4b chord lengths from its middle.
            double offset = (1 - bulge * bulge) / (4 * bulge);
            var centre = new Point3d((p1.X + p2.X) / 2 - (p2.Y - p1.Y) * offset, (p1.Y + p2.Y) / 2 + (p2.X - p1.X) * offset, 0);
            Vector3d radius = At(p1) - centre;
            return Enumerable.Range(0, count + 1).Select(i =>
            {
                double angle = sweep * i / count, cos = Math.Cos(angle), sin = Math.Sin(angle);
                return i == 0 ? At(p1) : i == count ? At(p2) : centre + new Vector3d(radius.X * cos - radius.Y * sin, radius.X * sin + radius.Y * cos, 0);
            }).ToArray();
        }
    }

    public class Line : Curve
    {
    }

    public class Arc : Curve
    {
    }

    public class Circle : Curve
    {
        private Vector3d normal;
        private readonly double radius;

        public Circle(Point3d center, Vector3d normal, double radius)
        {
            Center = center;
            this.normal = normal.GetNormal();
            this.radius = radius;
        }

        public Point3d Center { get; set; }

        public override void TransformBy(Matrix3d transform)
        {
            Center = Center.TransformBy(transform);
            normal = normal.TransformBy(transform).GetNormal();
        }

        /// <summary>
        /// A point a degree, from 0 round to 360, with the plane's axes as DXF's arbitrary axis
        /// rule picks them: X and Y for a circle in the XY plane.
        /// </summary>
        internal override Point3d[] Outline()
        {
            bool nearZ = Math.Abs(normal.X) < 1.0 / 64 && Math.Abs(normal.Y) < 1.0 / 64;
            Vector3d u = (nearZ ? new Vector3d(0, 1, 0) : new Vector3d(0, 0, 1)).CrossProduct(normal).GetNormal();
            Vector3d v = normal.CrossProduct(u);
            return Enumerable.Range(0, 361).Select(degree => degree % 360 * Math.PI / 180)
                .Select(angle => Center + (u * Math.Cos(angle) + v * Math.Sin(angle)) * radius).ToArray();
        }
    }

    public class Polyline : Curve
    {
        private ImmutableList<(Point2d Point, double Bulge)> vertices = ImmutableList<(Point2d, double)>.Empty;

        public bool Closed { get; set; }

        public int NumberOfVertices => vertices.Count;

        /// <summary>
        /// Sums each segment's chord c when straight, or its arc c·(1+b²)·atan|b|/|b| for bulge b.
        /// </summary>
        public double Length => Segments().Sum(i =>
        {
            double chord = (At(Next(i)) - At(vertices[i].Point)).Length, bulge = Math.Abs(vertices[i].Bulge);
            return bulge == 0 ? chord : chord * (1 + bulge * bulge) * Math.Atan(bulge) / bulge;
        });

        public void AddVertexAt(int index, Point2d point, double bulge, double startWidth, double endWidth) =>
            vertices = vertices.Insert(index, (point, bulge));

        public Point2d GetPoint2dAt(int index) => vertices[index].Point;

        public double GetBulgeAt(int index) => vertices[index].Bulge;

        /// <summary>
        /// Adds a Line for each straight segment and an Arc for each bulged one, in order.
        /// </summary>
        public void Explode(DBObjectCollection entitySet)
        {
            foreach (int i in Segments())
            {
                Point3d[] points = Segment(vertices[i].Point, Next(i), vertices[i].Bulge);
                entitySet.Add(vertices[i].Bulge == 0 ? new Line { Points = points } : new Arc { Points = points });
            }
        }

        internal override Point3d[] Outline()
        {
            var segments = new DBObjectCollection();
            Explode(segments);
            return Join(segments.Cast<Curve>()).ToArray();
        }

        // Segment i runs from vertex i to the next; the closing one counts when Closed.
        private IEnumerable<int> Segments() => Enumerable.Range(0, Math.Max(0, NumberOfVertices - (Closed ? 0 : 1)));

        private Point2d Next(int i) => vertices[(i + 1) % NumberOfVertices].Point;
    }

    public enum Poly3dType
    {
        SimplePoly
    }

    public class Polyline3d : Curve
    {
        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed)
        {
            Points = (closed ? vertices.Append(vertices[0]) : vertices).ToArray();
        }
    }

    public class Region : Entity
    {
        internal Point3d[] Loop { get; private init; }

        internal Vector3d Normal { get; private init; }

        /// <summary>
        /// One Region for the curves joined into a closed loop, or none when they don't close or
        /// enclose no area. Its normal is turned toward +Z; its loop runs counter-clockwise about it.
        /// </summary>
        public static DBObjectCollection CreateFromCurves(DBObjectCollection curves)
        {
            var regions = new DBObjectCollection();
            List<Point3d> loop = Curve.Join(curves.Cast<Curve>());
            if (loop == null || (loop[^1] - loop[0]).Length > Curve.Tolerance)
            {
                return regions;
            }
            loop.RemoveAt(loop.Count - 1);

            // A fan's cross products add up to twice the area along the normal.
            var normal = new Vector3d(0, 0, 0);
            for (int i = 1; i + 1 < loop.Count; i++)
            {
                normal += (loop[i] - loop[0]).CrossProduct(loop[i + 1] - loop[0]);
            }
            if (normal.Length < Curve.Tolerance)
            {
                return regions;
            }
            if (normal.Z < 0)
            {
                normal = normal * -1;
                loop.Reverse();
            }
            regions.Add(new Region { Loop = loop.ToArray(), Normal = normal.GetNormal() });
            return regions;
        }
    }

    public readonly record struct Solid3dMassProperties(Point3d Centroid);

    public class Solid3d : Entity
    {
        // Null while the solid is empty; top[i] lies over bottom[i].
        private Point3d[] bottom, top;
        private Vector3d normal;

        public bool RecordHistory { get; set; }

        public Extents3d? Bounds
        {
            get
            {
                Point3d[] all = bottom?.Concat(top).ToArray();
                return all == null ? null : new Extents3d(
                    new Point3d(all.Min(p => p.X), all.Min(p => p.Y), all.Min(p => p.Z)),
                    new Point3d(all.Max(p => p.X), all.Max(p => p.Y), all.Max(p => p.Z)));
            }
        }

        /// <summary>
        /// The centroid by Simpson's rule over the bottom, middle and top sections, exact here: a
        /// section's area is quadratic and its first moment cubic along the height.
        /// </summary>
        public Solid3dMassProperties MassProperties
        {
            get
            {
                var origin = new Point3d(0, 0, 0);
                var moment = new Vector3d(0, 0, 0);
                double volume = 0;
                foreach (var (t, weight) in new[] { (0.0, 1.0), (0.5, 4.0), (1.0, 1.0) })
                {
                    Point3d[] s = bottom.Select((p, i) => p + (top[i] - p) * t).ToArray();
                    for (int i = 1; i + 1 < s.Length; i++)
                    {
                        double area = weight * (s[i] - s[0]).CrossProduct(s[i + 1] - s[0]).DotProduct(normal);
                        volume += area;
                        moment += ((s[0] - origin) + (s[i] - origin) + (s[i + 1] - origin)) * (area / 3);
                    }
                }
                return new Solid3dMassProperties(origin + moment * (1 / volume));
            }
        }

        /// <summary>
        /// The solid between the region's loop and that loop moved by height along its normal and
        /// offset inward by |height|·tan(taperAngle): each vertex moves along its corner's miter, so
        /// every edge moves in by that distance. A height of 0 throws.
        /// </summary>
        public void Extrude(Region region, double height, double taperAngle)
        {
            if (height == 0)
            {
                throw new Runtime.Exception("eInvalidInput");
            }
            Point3d[] loop = region.Loop;
            int n = loop.Length;
            double inset = Math.Abs(height) * Math.Tan(taperAngle);
            normal = region.Normal;
            bottom = loop;
            top = loop.Select((p, i) =>
            {
                Vector3d inBefore = normal.CrossProduct(p - loop[(i + n - 1) % n]).GetNormal();
                Vector3d inAfter = normal.CrossProduct(loop[(i + 1) % n] - p).GetNormal();
                return p + normal * height + (inBefore + inAfter) * (inset / (1 + inBefore.DotProduct(inAfter)));
            }).ToArray();
        }

        public override void TransformBy(Matrix3d transform)
        {
            bottom = bottom?.Select(p => p.TransformBy(transform)).ToArray();
            top = top?.Select(p => p.TransformBy(transform)).ToArray();
            normal = normal.TransformBy(transform).GetNormal();
        }
    }
}
