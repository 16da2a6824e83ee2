namespace PDFLib
{
    /// <summary>
    /// A box in page space (y up, see PDFPageNET). A class with public lower-case fields, so it is saved as JSON
    /// (PdfPage.BbxJson) and read back with Newtonsoft.
    /// </summary>
    public class tpdfrectnet
    {
        public double left;
        public double bottom;
        public double right;
        public double top;

        public tpdfrectnet()
        {
        }

        public tpdfrectnet(double left, double bottom, double right, double top)
        {
            this.left = left;
            this.bottom = bottom;
            this.right = right;
            this.top = top;
        }

        internal tpdfrectnet Union(tpdfrectnet o)
        {
            return o == null ? this : new tpdfrectnet(System.Math.Min(left, o.left), System.Math.Min(bottom, o.bottom), System.Math.Max(right, o.right), System.Math.Max(top, o.top));
        }
    }

    /// <summary>
    /// A path point in page space. type is the kind of segment that ends at this point: 0 line, 1
    /// cubic Bezier (the first point of a sub-path is 0).
    /// </summary>
    public struct tpdfpointnet
    {
        public double x;
        public double y;
        public int type;
    }

    /// <summary>One sub-path; all points after the first share one segment type.</summary>
    public class tpdfpathnet
    {
        public tpdfpointnet[] pts;
    }

    /// <summary>An affine matrix [a b c d e f]: x' = a*x + c*y + e, y' = b*x + d*y + f.</summary>
    public class tpdfmatrixnet
    {
        public double a = 1, b, c, d = 1, e, f;

        internal tpdfmatrixnet Times(tpdfmatrixnet m)
        {
            return new tpdfmatrixnet { a = a * m.a + b * m.c, b = a * m.b + b * m.d, c = c * m.a + d * m.c, d = c * m.b + d * m.d, e = e * m.a + f * m.c + m.e, f = e * m.b + f * m.d + m.f };
        }

        internal tpdfpointnet Apply(double x, double y, int type)
        {
            return new tpdfpointnet { x = a * x + c * y + e, y = b * x + d * y + f, type = type };
        }
    }

    /// <summary>The geometry of one graphic object: its sub-paths.</summary>
    public class tpdfgeometrynet
    {
        public tpdfpathnet[] path;
    }

    /// <summary>One graphic object of an annotation's normal appearance.</summary>
    public class tpdfentitynet
    {
        private readonly tpdfgeometrynet _geometry;

        internal tpdfentitynet(tpdfgeometrynet geometry)
        {
            _geometry = geometry;
        }

        public tpdfgeometrynet geometry()
        {
            return _geometry;
        }
    }
}
