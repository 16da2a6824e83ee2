using Daldevik.Utility.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net.Http;

using System.Windows.Data;
using System.Windows.Markup;

namespace Daldevik.Utility.Mvvm.Views.Converters
{
    /// <summary>
    /// Loads images for binding from the application resources folder. SVG names are read from its
    /// Icons subfolder, converted and optionally recoloured, while other names are loaded as image
    /// sources. Results from file paths are cached by full path, but byte arrays are converted on
    /// every call.
    /// </summary>
    public class ConvIconLoader : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Static and keyed by the path alone, so every instance shares it, and the colours cached
        /// are those of whichever converter first loaded a path.
        /// </summary>
        public static Dictionary<string, object> _LoadedImages = new Dictionary<string, object>();

        public ConvIconLoader()
        {
        }

        public string ChangeColors { get; set; } = null; 

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object image = value;

            if ((parameter == null && value == null))
                return value;

            // The converter parameter takes precedence over the bound value as the file name.
            string fileName = parameter?.ToString();
            if(!(value is byte[]))
            {
                fileName = fileName ?? value?.ToString();

                string path = "";

                if (fileName != null && fileName.EndsWith("svg", StringComparison.OrdinalIgnoreCase))
                {
                    path = Path.Combine(FileUtility.GetApplicationResourcesPath(), "Icons", fileName);

                    if (!_LoadedImages.TryGetValue(path, out image))
                    {
                        var real = (SvgConverter.ConverterLogic.ConvertSvg(path, SvgConverter.ResultMode.DrawingImage).ConvertedObj as System.Windows.Media.DrawingImage);
                        if (ChangeColors != null)
                            ChangeColor(real);

                        image = real;
                    }
                    else
                        return image;
                }
                else
                {
                    path = Path.Combine(FileUtility.GetApplicationResourcesPath(), fileName);

                    if (!_LoadedImages.TryGetValue(path, out image))
                    {
                        image = path.ToImageSource();
                    }
                    else
                        return image;
                }

                _LoadedImages.Add(path, image);
            }
            else
            {
                // Byte arrays are converted on every call and never cached.
                if(value is byte[])
                   image= ((byte[])value).ToImageSource();
            }


            return image;
        }

        /// <summary>
        /// ChangeColors holds old and new colour pairs separated by spaces or commas, and an odd
        /// count throws InvalidDataException. For each pair, nested groups are searched recursively
        /// and solid brushes of exactly the old colour are replaced. Pairs apply in order, so in "a
        /// b b c" anything in a ends up as c.
        /// </summary>
        void ChangeColor( System.Windows.Media.DrawingImage drawingImage)
        {
            Action<System.Windows.Media.DrawingGroup , System.Windows.Media.Color ,System.Windows.Media.Color> changeColor=null;
            changeColor = new Action<System.Windows.Media.DrawingGroup, System.Windows.Media.Color, System.Windows.Media.Color>((dg, oc, nc) =>
            {
                foreach (var g in dg.Children)
                {
                    if (g is System.Windows.Media.DrawingGroup)
                    {
                        changeColor(g as System.Windows.Media.DrawingGroup, oc, nc);
                        continue;
                    }

                    var g1 = g as System.Windows.Media.GeometryDrawing;

                    if (g1?.Brush is System.Windows.Media.SolidColorBrush solid && solid.Color == oc)
                        g1.Brush = new System.Windows.Media.SolidColorBrush(nc);
                }
            });
            var colors = ChangeColors.Split(new string[] {" ", ",", },StringSplitOptions.RemoveEmptyEntries);

            if (colors.Length % 2 != 0)
                throw new InvalidDataException();

            for (int i = 0; i < colors.Length; i += 2)
            {
                var dg=drawingImage.Drawing as System.Windows.Media.DrawingGroup;
                var o = Extensions.ColorEx.FromHexMedia(colors[i]) ;
                var n = Extensions.ColorEx.FromHexMedia(colors[i + 1]);
                changeColor(dg,o,n);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
