/*
 * Holds geometry built from PDFLib tpdfpointnet points, converted to WPF Points. Every entity
 * carries a start and an end point. A line takes exactly those two, and the Bezier-named entity
 * takes four points.
 */
using PDFLib;

using System.Windows;

namespace Daldevik.Core.Graphics.Models
{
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

        public BizierEntity(tpdfpointnet pdfPoin0, tpdfpointnet pdfPoin1, tpdfpointnet pdfPoin2, tpdfpointnet pdfPoin3)
        {
            // The first of the four points becomes TranslationPoint, so StartPoint is the second
            // argument, MiddlePoint the third and EndPoint the fourth.
            TranslationPoint = new Point(pdfPoin0.x, pdfPoin0.y);
            StartPoint = new Point(pdfPoin1.x, pdfPoin1.y);
            MiddlePoint = new Point(pdfPoin2.x, pdfPoin2.y);
            EndPoint = new Point(pdfPoin3.x, pdfPoin3.y);
        }
    }
}
