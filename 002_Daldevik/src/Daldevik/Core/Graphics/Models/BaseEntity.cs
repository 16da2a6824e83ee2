using System.Windows;
using PDFLib;

namespace Daldevik.Core.Graphics.Models
{
    /// <summary>
    /// Base for drawing entities read from PDF path points; both ends are WPF points copied from
    /// the PDF coordinates unchanged.
    /// </summary>
    public abstract class BaseEntity
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
    }

    public class LineEntity : BaseEntity
    {
        public LineEntity(tpdfpointnet pdfPoin0, tpdfpointnet pdfPoin1)
        {
            StartPoint = new Point(pdfPoin0.x, pdfPoin0.y);
            EndPoint = new Point(pdfPoin1.x, pdfPoin1.y);
        }
    }

    public class BizierEntity : BaseEntity
    {
        public Point TranslationPoint { get; set; }
        public Point MiddlePoint { get; set; }
        /// <summary>
        /// Takes four PDF points in order: the first goes to TranslationPoint, then start, middle
        /// and end, so callers must pass them in that sequence.
        /// </summary>
        public BizierEntity(tpdfpointnet pdfPoin0, tpdfpointnet pdfPoin1, tpdfpointnet pdfPoin2, tpdfpointnet pdfPoin3)
        {
            TranslationPoint = new Point(pdfPoin0.x, pdfPoin0.y);
            StartPoint = new Point(pdfPoin1.x, pdfPoin1.y);
            MiddlePoint = new Point(pdfPoin2.x, pdfPoin2.y);
            EndPoint = new Point(pdfPoin3.x, pdfPoin3.y);
        }
    }
}
