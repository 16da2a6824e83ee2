using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Drawing.Color;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Point = System.Windows.Point;

namespace Daldevik.Utility.Extensions
{
    public static class ImageEx
    {
        /// <summary>
        /// Horizontal resolution of the screen in dots per inch.
        /// </summary>
        public static float DpiX
        {
            get
            {
                using (var g = Graphics.FromHwnd(IntPtr.Zero))
                    return g.DpiX;
            }
        }

        /// <summary>
        /// Device pixels per WPF unit on the element's screen, e.g. (1.5, 1.5) at 144 DPI.
        /// (1, 1) while the element is not shown.
        /// </summary>
        public static Point GetDPIScale(Visual visual)
        {
            var source = visual == null ? null : PresentationSource.FromVisual(visual);
            if (source?.CompositionTarget == null)
                return new Point(1, 1);
            var m = source.CompositionTarget.TransformToDevice;
            return new Point(m.M11, m.M22);
        }

        /// <summary>
        /// Loads the image file fully into memory (the file is not kept open) and freezes it, so
        /// any thread can use it. A missing file gives null.
        /// </summary>
        public static ImageSource ToImageSource(this string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            return File.ReadAllBytes(path).ToImageSource();
        }

        public static ImageSource ToImageSource(this byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return null;
            var image = new BitmapImage();
            using (var stream = new MemoryStream(bytes))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        /// <summary>
        /// The bitmap as a WPF image (e.g. for ribbon icons).
        /// </summary>
        public static ImageSource ConvertFromImage(this Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray().ToImageSource();
            }
        }

        /// <summary>
        /// Bounds of the pixels that are neither white nor transparent; empty for a blank image.
        /// </summary>
        public static Rectangle CropWhiteBorder(this Bitmap bitmap)
        {
            int width = bitmap.Width, height = bitmap.Height;
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var row = new int[width];
            int left = width, top = height, right = -1, bottom = -1;
            try
            {
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, width);
                    for (int x = 0; x < width; x++)
                    {
                        var c = Color.FromArgb(row[x]);
                        if (c.A == 0 || (c.R > 245 && c.G > 245 && c.B > 245))
                            continue;
                        if (x < left) left = x;
                        if (x > right) right = x;
                        if (y < top) top = y;
                        bottom = y;
                    }
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }
    }
}
