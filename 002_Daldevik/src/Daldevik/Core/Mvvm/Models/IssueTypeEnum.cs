using System.ComponentModel;

namespace Daldevik.Core.Mvvm.Models
{
    /// <summary>
    /// Bit values let the filter options be combined. The descriptions are the filter labels.
    /// </summary>
    public enum IssueTypeEnum
    {
        None = 0x00001,
        [Description("Show markups")]
        PdfAnnotation = 0x00002,
        [Description("Show MelbeNix inserts")]
        PdfFamilyPlacement = 0x00004,
        [Description("Show Place Objects")]
        Draw = 0x00008,
        [Description("Show unknown markups")]
        UnKnow = 0x00010,
        
    } 
}
