// Stand-in for SvgConverter.ConverterLogic (the SVG to WPF converter): compiled into Daldevik.dll as a linked file, since ResultMode is Daldevik's own; the drawing is done by the Svg package.
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Svg;

namespace SvgConverter
{
    /// <summary>
    /// The outcome of one conversion; ConvertedObj is a DrawingImage or a DrawingGroup, as asked.
    /// </summary>
    public class ConvertedSvgData
    {
        public string Filepath { get; set; }
        public object ConvertedObj { get; set; }
    }

    public static class ConverterLogic
    {
        /// <summary>
        /// Renders the SVG file with the Svg package at twice its size and wraps the bitmap in a
        /// DrawingGroup of the SVG's own size, so it keeps its layout size and stays sharp on
        /// high-DPI screens.
        /// </summary>
        public static ConvertedSvgData ConvertSvg(string path, ResultMode mode)
        {
            var svg = SvgDocument.Open<SvgDocument>(path);
            var size = svg.GetDimensions();
            BitmapSource source;
            using (var bitmap = svg.Draw((int)System.Math.Ceiling(size.Width * 2), (int)System.Math.Ceiling(size.Height * 2)))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
            var group = new DrawingGroup();
            group.Children.Add(new ImageDrawing(source, new Rect(0, 0, size.Width, size.Height)));
            object result = group;
            if (mode == ResultMode.DrawingImage)
                result = new DrawingImage(group);
            return new ConvertedSvgData { Filepath = path, ConvertedObj = result };
        }
    }
}
