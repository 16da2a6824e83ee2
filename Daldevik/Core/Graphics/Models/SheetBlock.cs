/*
 * Describes a named sheet block by its bounds and its PdfPage; PageModel is settable only inside
 * its assembly.
 */
using Daldevik.Core.Mvvm.Models;
using System.Windows;

namespace Daldevik.Core.Graphics.Models
{
    public partial class SheetBlock
    {
        public SheetBlock() { }
        public string Name { get; set; }
        public Rect Bounds { get; set; }
        public PdfPage PageModel { get; internal set; }
    }
}
