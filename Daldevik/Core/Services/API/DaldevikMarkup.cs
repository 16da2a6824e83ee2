using System.Drawing;

namespace Daldevik.Core.Services.API
{
    /// <summary>
    /// A PDF markup shown on a host. Parent is the platform of the page it belongs to (so
    /// Parent.Parent is the page); BoundingBox is in PDF points; RenderedAnnotation is its image.
    /// </summary>
    public abstract class DaldevikMarkup
    {
        protected DaldevikMarkup(int pdfMarkupId)
        {
            PdfMarkupId = pdfMarkupId;
        }

        public int PdfMarkupId { get; }
        public DaldevikPage.DaldevikPlatform Parent { get; set; }
        public DaldevikBoundingBox BoundingBox { get; set; }
        public Bitmap RenderedAnnotation { get; set; }
        public bool IsDrawn { get; protected set; }

        /// <summary>
        /// True when there is an image to draw on a page; hosts draw it when this holds.
        /// </summary>
        public virtual bool Draw()
        {
            return RenderedAnnotation != null && BoundingBox != null && Parent?.Parent != null;
        }

        /// <summary>
        /// Marks the markup as no longer drawn; hosts remove their graphics when this holds.
        /// </summary>
        public virtual bool Erase()
        {
            IsDrawn = false;
            return true;
        }

        /// <summary>
        /// Zooms the host view to the markup's box.
        /// </summary>
        public virtual bool Zoom()
        {
            var page = Parent.Parent;
            return Parent.ZoomWindow(page.ToPlatformPoint(BoundingBox.MinPoint), page.ToPlatformPoint(BoundingBox.MaxPoint));
        }
    }
}
