/*
 * Issue categories as single-bit values; every one except None carries a Description label, and
 * UnKnow's 0x010 equals 16.
 */
using Daldevik.Core.Mvvm.Models;
using System.ComponentModel;

namespace Daldevik.Core.Mvvm.Models
{
    public enum IssueTypeEnum
    {
        #region Binding
        None = 0x01,

        [Description("Show markups")]
        PdfAnnotation = 0x02,
        
        [Description("Show MelbeNix inserts")]
        PdfFamilyPlacement = 0x04,
        
        [Description("Show Place Objects")]
        Draw = 0x08,

        [Description("Show unknown markups")]
        UnKnow = 0x010
        #endregion

    }
}
