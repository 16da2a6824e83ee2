// Stand-in for the Revit API (Autodesk.Revit.DB geometry): points, vectors, transforms, boxes, curves
// (line, arc through three points, ellipse, NURBS, Hermite), solids and geometry containers, with real arithmetic.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Exceptions;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ Zero => new XYZ();
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public XYZ Add(XYZ source) => new XYZ(X + source.X, Y + source.Y, Z + source.Z);
        public XYZ Subtract(XYZ source) => new XYZ(X - source.X, Y - source.Y, Z - source.Z);
        public XYZ Multiply(double value) => new XYZ(X * value, Y * value, Z * value);
        public XYZ Divide(double value) => new XYZ(X / value, Y / value, Z / value);
        public XYZ Negate() => new XYZ(-X, -Y, -Z);
        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;
        public XYZ CrossProduct(XYZ s) => new XYZ(Y * s.Z - Z * s.Y, Z * s.X - X * s.Z, X * s.Y - Y * s.X);
        public double DistanceTo(XYZ source) => Subtract(source).GetLength();
        public bool IsZeroLength() => GetLength() < 1e-9;
        public bool IsAlmostEqualTo(XYZ source) => IsAlmostEqualTo(source, 1e-9);
        public bool IsAlmostEqualTo(XYZ source, double tolerance) => DistanceTo(source) <= tolerance;

        /// <summary>The unit vector; a zero vector stays zero.</summary>
        public XYZ Normalize()
        {
            double l = GetLength();
            return l < 1e-12 ? new XYZ() : Divide(l);
        }

        public static XYZ operator +(XYZ a, XYZ b) => a.Add(b);
        public static XYZ operator -(XYZ a, XYZ b) => a.Subtract(b);
        public static XYZ operator -(XYZ a) => a.Negate();
        public static XYZ operator *(XYZ a, double d) => a.Multiply(d);
        public static XYZ operator *(double d, XYZ a) => a.Multiply(d);
        public static XYZ operator /(XYZ a, double d) => a.Divide(d);

        public override string ToString() => FormattableString.Invariant($"({X:0.#########}, {Y:0.#########}, {Z:0.#########})");
    }

    public class UV
    {
        public UV() { }
        public UV(double u, double v) { U = u; V = v; }

        public double U { get; }
        public double V { get; }

        public static UV operator +(UV a, UV b) => new UV(a.U + b.U, a.V + b.V);
        public static UV operator /(UV a, double d) => new UV(a.U / d, a.V / d);

        public override string ToString() => FormattableString.Invariant($"({U:0.#########}, {V:0.#########})");
    }

    public class BoundingBoxUV
    {
        public BoundingBoxUV() { }
        public BoundingBoxUV(double minU, double minV, double maxU, double maxV) { Min = new UV(minU, minV); Max = new UV(maxU, maxV); }

        public UV Min { get; set; } = new UV();
        public UV Max { get; set; } = new UV();
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = new XYZ();
        public XYZ Max { get; set; } = new XYZ();
        /// <summary>Maps the box's own coordinates to model coordinates.</summary>
        public Transform Transform { get; set; } = Transform.Identity;
        public bool Enabled { get; set; } = true;

        /// <summary>The axis-aligned box around the points, or null when there are none.</summary>
        internal static BoundingBoxXYZ Of(IEnumerable<XYZ> points)
        {
            var list = points.ToList();
            if (list.Count == 0)
                return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z)),
                Max = new XYZ(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z))
            };
        }

        internal IEnumerable<XYZ> Corners()
        {
            foreach (double x in new[] { Min.X, Max.X })
                foreach (double y in new[] { Min.Y, Max.Y })
                    foreach (double z in new[] { Min.Z, Max.Z })
                        yield return new XYZ(x, y, z);
        }
    }

    /// <summary>An affine map: origin plus three basis vectors (the columns of the matrix).</summary>
    public class Transform
    {
        public Transform(Transform source)
        {
            Origin = source.Origin;
            BasisX = source.BasisX;
            BasisY = source.BasisY;
            BasisZ = source.BasisZ;
        }

        Transform(XYZ origin, XYZ bx, XYZ by, XYZ bz)
        {
            Origin = origin;
            BasisX = bx;
            BasisY = by;
            BasisZ = bz;
        }

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        public static Transform Identity => new Transform(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        public double Determinant => BasisX.DotProduct(BasisY.CrossProduct(BasisZ));

        public static Transform CreateTranslation(XYZ vector) => new Transform(vector, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        /// <summary>Rotation by angle (radians, right hand) about an axis through the origin.</summary>
        public static Transform CreateRotation(XYZ axis, double angle)
        {
            var k = axis.Normalize();
            Func<XYZ, XYZ> rot = v => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            return new Transform(XYZ.Zero, rot(XYZ.BasisX), rot(XYZ.BasisY), rot(XYZ.BasisZ));
        }

        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            var r = CreateRotation(axis, angle);
            r.Origin = origin - r.OfVector(origin);
            return r;
        }

        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);

        /// <summary>This transform applied after the right one.</summary>
        public Transform Multiply(Transform right) =>
            new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));

        public static Transform operator *(Transform left, Transform right) => left.Multiply(right);

        public Transform Inverse
        {
            get
            {
                double det = Determinant;
                if (Math.Abs(det) < 1e-15)
                    throw new InvalidOperationException("The transform is not invertible.");
                var r0 = BasisY.CrossProduct(BasisZ) / det;
                var r1 = BasisZ.CrossProduct(BasisX) / det;
                var r2 = BasisX.CrossProduct(BasisY) / det;
                var bx = new XYZ(r0.X, r1.X, r2.X);
                var by = new XYZ(r0.Y, r1.Y, r2.Y);
                var bz = new XYZ(r0.Z, r1.Z, r2.Z);
                var o = new XYZ(r0.DotProduct(Origin), r1.DotProduct(Origin), r2.DotProduct(Origin)).Negate();
                return new Transform(o, bx, by, bz);
            }
        }
    }

    public class Plane : GeometryObject
    {
        Plane(XYZ normal, XYZ origin)
        {
            Normal = normal.Normalize();
            Origin = origin;
            var helper = Math.Abs(Normal.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX;
            XVec = helper.CrossProduct(Normal).Normalize();
            YVec = Normal.CrossProduct(XVec);
        }

        public XYZ Normal { get; }
        public XYZ Origin { get; }
        public XYZ XVec { get; }
        public XYZ YVec { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            if (normal.IsZeroLength())
                throw new ArgumentsInconsistentException("The normal is a zero vector.");
            return new Plane(normal, origin);
        }
    }

    public class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint)
        {
            MinimumPoint = minimumPoint;
            MaximumPoint = maximumPoint;
        }

        public XYZ MinimumPoint { get; set; }
        public XYZ MaximumPoint { get; set; }

        /// <summary>True when the two boxes overlap or touch within the tolerance.</summary>
        public bool Intersects(Outline other, double tolerance) =>
            MinimumPoint.X <= other.MaximumPoint.X + tolerance && other.MinimumPoint.X <= MaximumPoint.X + tolerance &&
            MinimumPoint.Y <= other.MaximumPoint.Y + tolerance && other.MinimumPoint.Y <= MaximumPoint.Y + tolerance &&
            MinimumPoint.Z <= other.MaximumPoint.Z + tolerance && other.MinimumPoint.Z <= MaximumPoint.Z + tolerance;
    }

    /// <summary>A window rectangle in screen pixels.</summary>
    public class Rectangle
    {
        public Rectangle() { }
        public Rectangle(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }
    }

    public abstract class GeometryObject
    {
        /// <summary>The points that bound this object (tessellation of curves and edges).</summary>
        internal virtual IEnumerable<XYZ> Points() => Enumerable.Empty<XYZ>();

        internal virtual GeometryObject TransformedBy(Transform t) => this;
    }

    public abstract class Curve : GeometryObject
    {
        protected double _t0, _t1;

        public bool IsBound { get; protected set; } = true;

        /// <summary>The point at a raw parameter.</summary>
        internal abstract XYZ At(double t);

        public double GetEndParameter(int index)
        {
            CheckBound();
            return index == 0 ? _t0 : _t1;
        }

        public XYZ GetEndPoint(int index) => At(GetEndParameter(index));

        public XYZ Evaluate(double parameter, bool normalized)
        {
            if (normalized)
                CheckBound();
            return At(normalized ? _t0 + parameter * (_t1 - _t0) : parameter);
        }

        public virtual IList<XYZ> Tessellate()
        {
            CheckBound();
            int n = Segments();
            return Enumerable.Range(0, n + 1).Select(i => At(_t0 + (_t1 - _t0) * i / n)).ToList();
        }

        public virtual double Length
        {
            get
            {
                var pts = Tessellate();
                double l = 0;
                for (int i = 1; i < pts.Count; i++)
                    l += pts[i].DistanceTo(pts[i - 1]);
                return l;
            }
        }

        public abstract Curve CreateReversed();
        public abstract Curve CreateTransformed(Transform transform);

        protected virtual int Segments() => 32;

        protected void CheckBound()
        {
            if (!IsBound)
                throw new InvalidOperationException("The curve is unbound.");
        }

        internal override IEnumerable<XYZ> Points() => IsBound ? Tessellate() : Enumerable.Empty<XYZ>();
        internal override GeometryObject TransformedBy(Transform t) => CreateTransformed(t);
    }

    public class Line : Curve
    {
        Line(XYZ origin, XYZ direction, double length, bool bound)
        {
            Origin = origin;
            Direction = direction;
            _t1 = length;
            IsBound = bound;
        }

        public XYZ Origin { get; }
        /// <summary>Unit direction; the raw parameter is the distance from Origin.</summary>
        public XYZ Direction { get; }

        internal override XYZ At(double t) => Origin + Direction * t;

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            double l = endpoint1.DistanceTo(endpoint2);
            if (l < 0.00256)
                throw new ArgumentsInconsistentException("Curve length is too small for Revit's tolerance (as identified by Application.ShortCurveTolerance).");
            return new Line(endpoint1, (endpoint2 - endpoint1) / l, l, true);
        }

        public static Line CreateUnbound(XYZ origin, XYZ direction)
        {
            if (direction.IsZeroLength())
                throw new ArgumentsInconsistentException("The direction is a zero vector.");
            return new Line(origin, direction.Normalize(), 0, false);
        }

        public override IList<XYZ> Tessellate()
        {
            CheckBound();
            return new List<XYZ> { GetEndPoint(0), GetEndPoint(1) };
        }

        public override double Length => IsBound ? _t1 : double.PositiveInfinity;

        public override Curve CreateReversed() => IsBound ? CreateBound(GetEndPoint(1), GetEndPoint(0)) : CreateUnbound(Origin, Direction.Negate());

        public override Curve CreateTransformed(Transform t) =>
            IsBound ? CreateBound(t.OfPoint(GetEndPoint(0)), t.OfPoint(GetEndPoint(1))) : CreateUnbound(t.OfPoint(Origin), t.OfVector(Direction));
    }

    public class Arc : Curve
    {
        Arc(XYZ center, double radius, XYZ xDir, XYZ yDir, double start, double end)
        {
            Center = center;
            Radius = radius;
            XDirection = xDir;
            YDirection = yDir;
            _t0 = start;
            _t1 = end;
        }

        public XYZ Center { get; }
        public double Radius { get; }
        public XYZ XDirection { get; }
        public XYZ YDirection { get; }
        public XYZ Normal => XDirection.CrossProduct(YDirection);

        internal override XYZ At(double t) => Center + XDirection * (Radius * Math.Cos(t)) + YDirection * (Radius * Math.Sin(t));

        /// <summary>The arc that starts at end0, passes through pointOnArc and ends at end1.</summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            var u = pointOnArc - end0;
            var v = end1 - end0;
            var w = u.CrossProduct(v);
            double w2 = w.DotProduct(w);
            if (w2 < 1e-18 || end0.IsAlmostEqualTo(end1))
                throw new ArgumentsInconsistentException("The points are collinear or coincide; no arc passes through them.");
            var center = end0 + (v * u.DotProduct(u) - u * v.DotProduct(v)).CrossProduct(w) / (2 * w2);
            double r = center.DistanceTo(end0);
            var normal = (pointOnArc - end0).CrossProduct(end1 - pointOnArc).Normalize();
            var x = (end0 - center) / r;
            var y = normal.CrossProduct(x);
            var d = end1 - center;
            double sweep = Math.Atan2(d.DotProduct(y), d.DotProduct(x));
            if (sweep <= 0)
                sweep += 2 * Math.PI;
            return new Arc(center, r, x, y, 0, sweep);
        }

        public override double Length => Radius * (_t1 - _t0);

        protected override int Segments() => Math.Max(4, (int)Math.Ceiling((_t1 - _t0) / (Math.PI / 32)));

        public override Curve CreateReversed() => Create(GetEndPoint(1), GetEndPoint(0), Evaluate(0.5, true));

        public override Curve CreateTransformed(Transform t) =>
            Create(t.OfPoint(GetEndPoint(0)), t.OfPoint(GetEndPoint(1)), t.OfPoint(Evaluate(0.5, true)));
    }

    public class Ellipse : Curve
    {
        Ellipse(XYZ center, double rx, double ry, XYZ xDir, XYZ yDir, double p0, double p1)
        {
            Center = center;
            RadiusX = rx;
            RadiusY = ry;
            XDirection = xDir;
            YDirection = yDir;
            _t0 = p0;
            _t1 = p1;
        }

        public XYZ Center { get; }
        public double RadiusX { get; }
        public double RadiusY { get; }
        public XYZ XDirection { get; }
        public XYZ YDirection { get; }
        public XYZ Normal => XDirection.CrossProduct(YDirection);

        internal override XYZ At(double t) => Center + XDirection * (RadiusX * Math.Cos(t)) + YDirection * (RadiusY * Math.Sin(t));

        public static Curve CreateCurve(XYZ center, double radiusX, double radiusY, XYZ xDirection, XYZ yDirection, double param0, double param1)
        {
            if (radiusX <= 0 || radiusY <= 0 || param1 <= param0)
                throw new ArgumentsInconsistentException("The ellipse radii must be positive and param1 greater than param0.");
            return new Ellipse(center, radiusX, radiusY, xDirection.Normalize(), yDirection.Normalize(), param0, param1);
        }

        protected override int Segments() => Math.Max(8, (int)Math.Ceiling((_t1 - _t0) / (Math.PI / 32)));

        public override Curve CreateReversed() => new Ellipse(Center, RadiusX, RadiusY, XDirection, YDirection.Negate(), -_t1, -_t0);

        public override Curve CreateTransformed(Transform t) =>
            new Ellipse(t.OfPoint(Center), RadiusX, RadiusY, t.OfVector(XDirection), t.OfVector(YDirection), _t0, _t1);
    }

    /// <summary>A rational B-spline evaluated with de Boor's algorithm.</summary>
    public class NurbSpline : Curve
    {
        NurbSpline(int degree, IList<double> knots, IList<XYZ> controlPoints, IList<double> weights)
        {
            Degree = degree;
            Knots = knots.ToList();
            CtrlPoints = controlPoints.ToList();
            Weights = weights.ToList();
            _t0 = Knots[degree];
            _t1 = Knots[CtrlPoints.Count];
        }

        public int Degree { get; }
        public IList<double> Knots { get; }
        public IList<XYZ> CtrlPoints { get; }
        public IList<double> Weights { get; }
        public bool IsRational => Weights.Distinct().Count() > 1;
        public bool IsCyclic => false;

        /// <summary>A clamped spline of degree min(3, n-1) with uniform knots over [0, 1].</summary>
        public static Curve CreateCurve(IList<XYZ> controlPoints, IList<double> weights)
        {
            int n = controlPoints.Count;
            if (n < 2 || weights.Count != n)
                throw new ArgumentsInconsistentException("A spline needs at least two control points and one weight per point.");
            int p = Math.Min(3, n - 1);
            var knots = new List<double>();
            for (int i = 0; i <= p; i++)
                knots.Add(0);
            for (int i = 1; i < n - p; i++)
                knots.Add((double)i / (n - p));
            for (int i = 0; i <= p; i++)
                knots.Add(1);
            return new NurbSpline(p, knots, controlPoints, weights);
        }

        /// <summary>A spline from its own data, checked as Revit checks it (clamped, non-decreasing knots).</summary>
        public static Curve CreateCurve(int degree, IList<double> knots, IList<XYZ> controlPoints, IList<double> weights)
        {
            int n = controlPoints.Count;
            if (degree < 1 || n <= degree || knots.Count != n + degree + 1 || weights.Count != n
                    || knots.Zip(knots.Skip(1), (a, b) => b < a).Any(o => o)
                    || knots[degree] != knots[0] || knots[n] != knots[n + degree])
                throw new ArgumentException("The degree, knots, control points and weights do not make a NURBS curve.");
            return new NurbSpline(degree, knots, controlPoints, weights);
        }

        /// <summary>The same curve as cubic Bezier pieces, one per Hermite segment.</summary>
        public static NurbSpline Create(HermiteSpline hermiteSpline)
        {
            var pts = hermiteSpline.ControlPoints;
            var tan = hermiteSpline.Tangents;
            int segs = hermiteSpline.SegmentCount;
            var cps = new List<XYZ> { pts[0] };
            var knots = new List<double> { 0, 0, 0, 0 };
            for (int i = 0; i < segs; i++)
            {
                int j = (i + 1) % pts.Count;
                cps.Add(pts[i] + tan[i] / 3);
                cps.Add(pts[j] - tan[j] / 3);
                cps.Add(pts[j]);
                knots.AddRange(i == segs - 1 ? new double[] { i + 1, i + 1, i + 1, i + 1 } : new double[] { i + 1, i + 1, i + 1 });
            }
            return new NurbSpline(3, knots, cps, cps.Select(o => 1.0).ToList());
        }

        internal override XYZ At(double t)
        {
            int p = Degree, n = CtrlPoints.Count;
            t = Math.Max(_t0, Math.Min(_t1, t));
            int k = p;
            while (k < n - 1 && t >= Knots[k + 1])
                k++;
            var d = new double[p + 1][];
            for (int j = 0; j <= p; j++)
            {
                var c = CtrlPoints[j + k - p];
                double w = Weights[j + k - p];
                d[j] = new[] { c.X * w, c.Y * w, c.Z * w, w };
            }
            for (int r = 1; r <= p; r++)
                for (int j = p; j >= r; j--)
                {
                    double den = Knots[j + 1 + k - r] - Knots[j + k - p];
                    double a = den == 0 ? 0 : (t - Knots[j + k - p]) / den;
                    for (int m = 0; m < 4; m++)
                        d[j][m] = (1 - a) * d[j - 1][m] + a * d[j][m];
                }
            return new XYZ(d[p][0] / d[p][3], d[p][1] / d[p][3], d[p][2] / d[p][3]);
        }

        protected override int Segments() => Math.Max(16, 8 * (CtrlPoints.Count - Degree));

        public override Curve CreateReversed()
        {
            double a = Knots.First(), b = Knots.Last();
            return new NurbSpline(Degree, Knots.Reverse().Select(k => a + b - k).ToList(), CtrlPoints.Reverse().ToList(), Weights.Reverse().ToList());
        }

        public override Curve CreateTransformed(Transform t) =>
            new NurbSpline(Degree, Knots, CtrlPoints.Select(t.OfPoint).ToList(), Weights);
    }

    /// <summary>A cubic Hermite spline through its points; point i sits at parameter i.</summary>
    public class HermiteSpline : Curve
    {
        HermiteSpline(IList<XYZ> points, bool periodic)
        {
            ControlPoints = points.ToList();
            IsPeriodic = periodic;
            int n = ControlPoints.Count;
            Tangents = Enumerable.Range(0, n).Select(i =>
            {
                if (periodic)
                    return (ControlPoints[(i + 1) % n] - ControlPoints[(i + n - 1) % n]) / 2;
                if (i == 0)
                    return ControlPoints[1] - ControlPoints[0];
                if (i == n - 1)
                    return ControlPoints[n - 1] - ControlPoints[n - 2];
                return (ControlPoints[i + 1] - ControlPoints[i - 1]) / 2;
            }).ToList();
            _t1 = SegmentCount;
        }

        public IList<XYZ> ControlPoints { get; }
        public IList<XYZ> Tangents { get; }
        public bool IsPeriodic { get; }
        internal int SegmentCount => IsPeriodic ? ControlPoints.Count : ControlPoints.Count - 1;

        public static HermiteSpline Create(IList<XYZ> controlPoints, bool periodic)
        {
            if (controlPoints.Count < 2 || (periodic && controlPoints.Count < 3))
                throw new ArgumentsInconsistentException("Too few control points for a Hermite spline.");
            return new HermiteSpline(controlPoints, periodic);
        }

        internal override XYZ At(double t)
        {
            t = Math.Max(_t0, Math.Min(_t1, t));
            int i = Math.Min((int)Math.Floor(t), SegmentCount - 1);
            int j = (i + 1) % ControlPoints.Count;
            double s = t - i, s2 = s * s, s3 = s2 * s;
            return ControlPoints[i] * (2 * s3 - 3 * s2 + 1) + Tangents[i] * (s3 - 2 * s2 + s)
                + ControlPoints[j] * (-2 * s3 + 3 * s2) + Tangents[j] * (s3 - s2);
        }

        protected override int Segments() => 16 * SegmentCount;

        public override Curve CreateReversed()
        {
            var pts = ControlPoints.Reverse().ToList();
            if (IsPeriodic)
                pts.Insert(0, pts[pts.Count - 1]);
            return new HermiteSpline(IsPeriodic ? pts.Take(pts.Count - 1).ToList() : pts, IsPeriodic);
        }

        public override Curve CreateTransformed(Transform t) => new HermiteSpline(ControlPoints.Select(t.OfPoint).ToList(), IsPeriodic);
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        readonly List<Curve> _curves = new List<Curve>();

        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            foreach (var c in curves)
                loop.Append(c);
            return loop;
        }

        public void Append(Curve curve) => _curves.Add(curve);
        public int NumberOfCurves() => _curves.Count;

        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>An edge kept as its tessellation.</summary>
    public class Edge : GeometryObject
    {
        readonly List<XYZ> _points;

        internal Edge(IEnumerable<XYZ> points) { _points = points.ToList(); }

        public IList<XYZ> Tessellate() => _points.ToList();
        internal override IEnumerable<XYZ> Points() => _points;
    }

    public class EdgeArray : IEnumerable<Edge>
    {
        readonly List<Edge> _edges;

        internal EdgeArray(IEnumerable<Edge> edges) { _edges = edges.ToList(); }

        public int Size => _edges.Count;
        public bool IsEmpty => _edges.Count == 0;
        public Edge this[int index] => _edges[index];

        public IEnumerator<Edge> GetEnumerator() => _edges.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Solid : GeometryObject
    {
        internal Solid(IEnumerable<Edge> edges, double volume)
        {
            Edges = new EdgeArray(edges);
            Volume = volume;
        }

        public EdgeArray Edges { get; }
        public double Volume { get; }

        internal override IEnumerable<XYZ> Points() => Edges.SelectMany(e => e.Points());
        internal override GeometryObject TransformedBy(Transform t) => SolidUtils.CreateTransformed(this, t);
    }

    public static class SolidUtils
    {
        public static Solid CreateTransformed(Solid solid, Transform transform) =>
            new Solid(solid.Edges.Select(e => new Edge(e.Tessellate().Select(transform.OfPoint))), solid.Volume * Math.Abs(transform.Determinant));
    }

    public static class GeometryCreationUtilities
    {
        /// <summary>Sweeps the loops (the first is the outer one, the rest are holes) along a direction.</summary>
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
        {
            if (profileLoops.Count == 0 || extrusionDist <= 0 || extrusionDir.IsZeroLength())
                throw new ArgumentsInconsistentException("An extrusion needs a profile, a direction and a positive distance.");
            var dir = extrusionDir.Normalize();
            var shift = Transform.CreateTranslation(dir * extrusionDist);
            var edges = new List<Edge>();
            double area = 0;
            for (int i = 0; i < profileLoops.Count; i++)
            {
                var pts = new List<XYZ>();
                foreach (var c in profileLoops[i])
                {
                    var t = c.Tessellate();
                    edges.Add(new Edge(t));
                    edges.Add(new Edge(t.Select(shift.OfPoint)));
                    edges.Add(new Edge(new[] { t[0], shift.OfPoint(t[0]) }));
                    pts.AddRange(t.Take(t.Count - 1));
                }
                var vectorArea = XYZ.Zero;
                for (int k = 0; k < pts.Count; k++)
                    vectorArea += pts[k].CrossProduct(pts[(k + 1) % pts.Count]) / 2;
                double a = Math.Abs(vectorArea.DotProduct(dir));
                area += i == 0 ? a : -a;
            }
            return new Solid(edges, area * extrusionDist);
        }
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        readonly List<GeometryObject> _objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects) { _objects = objects.ToList(); }

        public GeometryElement GetTransformed(Transform transform) => new GeometryElement(_objects.Select(o => o.TransformedBy(transform)));

        internal override IEnumerable<XYZ> Points() => _objects.SelectMany(o => o.Points());
        internal override GeometryObject TransformedBy(Transform t) => GetTransformed(t);

        public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A family symbol's geometry placed by an instance transform.</summary>
    public class GeometryInstance : GeometryObject
    {
        readonly GeometryElement _symbol;

        internal GeometryInstance(GeometryElement symbolGeometry, Transform transform)
        {
            _symbol = symbolGeometry;
            Transform = transform;
        }

        public Transform Transform { get; }

        public GeometryElement GetSymbolGeometry() => _symbol;
        public GeometryElement GetInstanceGeometry() => _symbol.GetTransformed(Transform);

        internal override IEnumerable<XYZ> Points() => GetInstanceGeometry().Points();
        internal override GeometryObject TransformedBy(Transform t) => new GeometryInstance(_symbol, t * Transform);
    }

    public class Options
    {
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Undefined;
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public View View { get; set; }
    }
}
