// Stand-in for the AutoCAD .NET API, to build and run the library here.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Geometry
{
    public readonly record struct Point2d(double X, double Y);

    public readonly record struct Point3d(double X, double Y, double Z)
    {
        public Point3d TransformBy(Matrix3d m)
        {
            var (x, y, z) = m.Apply(X, Y, Z, 1);
            return new Point3d(x, y, z);
        }

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    public readonly record struct Vector3d(double X, double Y, double Z)
    {
        internal double Length => Math.Sqrt(DotProduct(this));

        public Vector3d GetNormal() => this * (1 / Length);

        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;

        internal Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        /// <summary>
        /// Applies the matrix's linear part only: a displacement leaves a vector as it is.
        /// </summary>
        public Vector3d TransformBy(Matrix3d m)
        {
            var (x, y, z) = m.Apply(X, Y, Z, 0);
            return new Vector3d(x, y, z);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3d operator *(Vector3d v, double s) => new Vector3d(v.X * s, v.Y * s, v.Z * s);
    }

    public readonly struct Matrix3d
    {
        private readonly double[] data;

        /// <summary>
        /// Takes the 16 numbers of a 4x4 matrix row by row; the last column holds the displacement.
        /// </summary>
        public Matrix3d(double[] data)
        {
            this.data = (double[])data.Clone();
        }

        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        internal (double, double, double) Apply(double x, double y, double z, double w)
        {
            double[] m = data;
            double Row(int r) => m[4 * r] * x + m[4 * r + 1] * y + m[4 * r + 2] * z + m[4 * r + 3] * w;
            return (Row(0), Row(1), Row(2));
        }
    }

    public readonly record struct Extents3d(Point3d MinPoint, Point3d MaxPoint);

    public class Point3dCollection : List<Point3d>
    {
    }
}
