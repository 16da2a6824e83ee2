// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Geometry): points, vectors and the XY plane with plain arithmetic.
using System.Collections.ObjectModel;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
        public static Point2d operator -(Point2d p, Vector2d v) => new Point2d(p.X - v.X, p.Y - v.Y);
        public override string ToString() => $"({X},{Y})";
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public Vector2d Subtract(Vector2d v) => new Vector2d(X - v.X, Y - v.Y);
        public static Vector2d operator *(Vector2d v, double f) => new Vector2d(v.X * f, v.Y * f);
        public static Vector2d operator /(Vector2d v, double f) => new Vector2d(v.X / f, v.Y / f);
        public override string ToString() => $"({X},{Y})";
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        /// <summary>The point at 2D coordinates (x along the plane's X axis, y along its Y axis) on the plane.</summary>
        public Point3d(Plane plane, Point2d point)
            : this(plane.Origin.X + point.X, plane.Origin.Y + point.Y, plane.Origin.Z) { }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public override string ToString() => $"({X},{Y},{Z})";
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public override string ToString() => $"({X},{Y},{Z})";
    }

    /// <summary>The plane Z = 0 of the world coordinate system (the only plane the callers build).</summary>
    public class Plane
    {
        public Point3d Origin { get; } = new Point3d(0, 0, 0);
        public Vector3d Normal { get; } = new Vector3d(0, 0, 1);
    }

    /// <summary>Viewport numbers; empty means every viewport.</summary>
    public class IntegerCollection : Collection<int>
    {
    }
}
