using System.Windows;

namespace Daldevik.Core.Services.API
{
    /// <summary>
    /// A PDF page shown on a host. BoundingBox is the page's box in PDF points; Scale gives the
    /// host units per PDF point; Platform does the host-side work (layout, extents, zoom).
    /// </summary>
    public abstract class DaldevikPage
    {
        protected DaldevikPage(int pageNumber)
        {
            PageNumber = pageNumber;
        }

        public int PageNumber { get; }
        public DaldevikPlatform Platform { get; protected set; }
        public DaldevikBoundingBox BoundingBox { get; set; }
        public (double ScaleX, double ScaleY) Scale { get; set; } = (1.0, 1.0);

        /// <summary>
        /// Maps a PDF point to host coordinates: the offset from the page box's lower-left corner,
        /// scaled, from the layout box's lower-left corner. For example, X 150 on a page box from
        /// 100, scale 2, layout box from 10 gives (150-100)*2+10 = 110.
        /// </summary>
        public Point ToPlatformPoint(Point pdfPoint)
        {
            var layout = Platform.LayoutBoundingBox;
            return new Point((pdfPoint.X - BoundingBox.MinPoint.X) * Scale.ScaleX + layout.MinPoint.X,
                             (pdfPoint.Y - BoundingBox.MinPoint.Y) * Scale.ScaleY + layout.MinPoint.Y);
        }

        /// <summary>
        /// The host side of a page; Parent is the page it works for.
        /// </summary>
        public abstract class DaldevikPlatform
        {
            protected DaldevikPlatform(EPlatform platform)
            {
                PlatformType = platform;
            }

            public EPlatform PlatformType { get; }
            public DaldevikPage Parent { get; set; }

            /// <summary>
            /// Look for layouts whose name only partly matches when no layout has the exact name.
            /// </summary>
            public bool PartialFind { get; set; }

            /// <summary>
            /// The id of the named layout, or null when there is none.
            /// </summary>
            public abstract object FindLayoutId(string name);
            public abstract object CurrentLayoutId { get; set; }
            public abstract DaldevikBoundingBox LayoutBoundingBox { get; internal set; }

            /// <summary>
            /// How far the page's height/width proportion is from the layout's; 0 when they agree.
            /// </summary>
            public abstract double PdfToLayoutRatio { get; }
            public abstract bool ZoomWindow(Point minPt, Point maxPt);
        }
    }
}
