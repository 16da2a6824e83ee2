/*
 * Estimates the printed size of a Revit text element by drawing its text into an off-screen GDI+
 * bitmap and measuring that bitmap. GetTextSize reads the font name, style flags and text size
 * from the element's type. It then grows a System.Drawing font until GetCapHeightInPixels reaches
 * the target pixel height. Each line is drawn onto a white bitmap sized from the element's
 * bounding box in the view, the bitmap is cropped, and the cropped pixel size is converted back to
 * feet. ImageEx.DpiX is the pixels-per-inch factor used for both conversions.
 */
namespace Daldevik.Rvt.APIUtility.Extension
{
    using Autodesk.Revit.DB;
    using Daldevik.Utility.Extensions;
    using System;
    using System.Drawing;
    using System.Drawing.Text;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;

    using RvtApiEx.Extension;

    public static class TextElementEx
    {
        /// <summary>
        /// Scales the font size by the ratio of cell ascent to em height, so the result is in the
        /// same unit as fnt.Size; with a ratio of 0.9, a size-10 font gives 9.
        /// </summary>
        private static float GetCapHeightInPixels(System.Drawing.Font fnt)
        {
            var fontFamily = fnt.FontFamily;
            int ascent = fontFamily.GetCellAscent(fnt.Style);
            int lineSpace = fontFamily.GetCellDescent(fnt.Style);
            return fnt.Size * ascent / fontFamily.GetEmHeight(fnt.Style);
        }
        /// <summary>
        /// Returns width and height in feet, Revit's internal length unit.
        /// </summary>
        public static System.Windows.Size GetTextSize(this TextElement textElement, View view)
        {
            float dpiXcof = ImageEx.DpiX;
            var f = new InstalledFontCollection();
            var fonts = f.Families;

            /// Font Name and Size
            var parameter = textElement.Document.GetElement(textElement.GetTypeId())?
                .get_Parameter(BuiltInParameter.TEXT_SIZE)?.AsDouble();
            double h = (parameter ?? 0);

            var fontName = "Arial";

            var p = textElement.Symbol.get_Parameter(BuiltInParameter.TEXT_FONT);
            fontName = p.AsString() ?? p.AsValueString() ?? fontName;
            // A font name that matches no installed family falls back to the first installed
            // family, so the Font constructors below always get an installed family name.
            FontFamily fontTypeParam = fonts.FirstOrDefault(o => o.Name == fontName) ?? f.Families.First();


            /// Bold | Italic | Underline
            var boldVal = textElement.Symbol.get_Parameter(BuiltInParameter.TEXT_STYLE_BOLD).AsInteger() == 1;
            var italicVal = textElement.Symbol.get_Parameter(BuiltInParameter.TEXT_STYLE_ITALIC).AsInteger() == 1;
            var underlineVal = textElement.Symbol.get_Parameter(BuiltInParameter.TEXT_STYLE_UNDERLINE).AsInteger() == 1;
            var width = textElement.Symbol.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE).AsDouble();

            // Feet times 12 gives inches, and inches times DPI gives pixels; a 3/32-inch text size
            // (0.0078125 ft) at 96 DPI targets 9 pixels.
            float textSizeInPixels = (float)(textElement.Symbol.get_Parameter(BuiltInParameter.TEXT_SIZE).AsDouble() * 12d * dpiXcof);
            System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular;
            if (boldVal || italicVal | underlineVal)
            {
                fontStyle |= (boldVal ? System.Drawing.FontStyle.Bold : 0);
                fontStyle |= (italicVal ? System.Drawing.FontStyle.Italic : 0);
                fontStyle |= (underlineVal ? System.Drawing.FontStyle.Underline : 0);
            }

            // Starting font at size 10; the loop below replaces it, unless the target height is
            // zero.
            System.Drawing.Font fnt = new System.Drawing.Font(fontTypeParam.Name, 10, fontStyle);

            var fntHeight = 0f;
            var fontSize = 0.1f;
            // Raises the size from 0.1 in steps of 0.05, disposing each discarded font, and stops
            // at the first size whose cap height reaches the target. With a 0.9 ratio and a
            // 9-pixel target it stops at about 10; a zero text size skips the loop and keeps the
            // size-10 font.
            while (fntHeight < textSizeInPixels)
            {
                fontSize += 0.05f;
                fnt.Dispose();
                fnt = new System.Drawing.Font(fontTypeParam.Name, fontSize, fontStyle);
                fntHeight = GetCapHeightInPixels(fnt);
            }

            string displayString = textElement.Text;
            var bbx = textElement.GetBoundingBox(view);
            double width_ = bbx.Width() * 12 * dpiXcof;
            double length_ = bbx.Length() * 12 * dpiXcof;
            // An element with no category gets a bitmap twice as wide.
            if (textElement.Category == null)
            {
                width_ = width_ * 2;
            }
            // The X extent becomes the bitmap width and the Y extent the bitmap height; a box that
            // rounds to zero pixels either way makes the Bitmap constructor throw.
            var sizeInPixel = new SizeF((float)width_.Round(0), (float)length_.Round(0));

            // Double returns are swapped for this marker before the split on single returns, so a
            // blank line stays inside one piece as a marker.
            var strNewLine = "■0";
            displayString = displayString.Replace("\r\r", strNewLine);


            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(
                (int)sizeInPixel.Width, (int)sizeInPixel.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bmp))
                using (var format = new StringFormat(System.Drawing.StringFormatFlags.FitBlackBox))
                {
                    graphics.FillRectangle(System.Drawing.Brushes.White, 0, 0, bmp.Width, bmp.Height);
                    var txs = Regex.Split(displayString, "\\r");
                    int j = 0;
                    // j counts rows of fnt.Height, and each segment after a marker moves it two
                    // extra rows; for "A\r\rB", A is drawn at row 0 and B at row 3.
                    for (int i = 0; i < txs.Length; i++)
                    {
                        var ts = txs[i].Split(new[] { strNewLine }, StringSplitOptions.None);
                        for (int k = 0; k < ts.Length; k++)
                        {
                            //--Revit is detect empty space as a space letter too. so --double the vertical position for enough carriage space
                            if (k != 0)
                            {
                                j++;
                                j++;
                            }
                            graphics.DrawString(ts[k], fnt, System.Drawing.Brushes.Black,
                                new System.Drawing.RectangleF(0, j++ * fnt.Height, bmp.Width, bmp.Height),
                                format);
                        }
                    }
                }
                // The bounding-box size is replaced by the dimensions of the bitmap that
                // CropWhiteBorder returns.
                var cropped = bmp.CropWhiteBorder();
                sizeInPixel = new SizeF(cropped.Width, cropped.Height);
            }
            fnt.Dispose();
            f.Dispose();

            // Pixels divided by DPI give inches, and 0.0833333 (about 1/12) turns inches into
            // feet; 96 pixels at 96 DPI give 1 inch, about 0.0833 ft.
            var width2 = (sizeInPixel.Width / dpiXcof) * 0.0833333;
            var height = (sizeInPixel.Height / dpiXcof) * 0.0833333;
            return new System.Windows.Size(width2, height);
        }
    }
}
