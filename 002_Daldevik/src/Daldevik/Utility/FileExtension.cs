using System.ComponentModel;

namespace Daldevik.Utility
{
    /// <summary>
    /// Descriptions are file-dialog filter strings. "others" and "pst" share 0x20, so they have the
    /// same value.
    /// </summary>
    public enum FileExtension
    {
        [Description("Pdf File|*.pdf")]
        pdf = 0x0001,
        [Description("MelbeNix project|*.mx")]
        mx = 0x0004,
        [Description("Temp File|*.temp")]
        temp = 0x0008,
        [Description("Temp File|*.Jpg")]
        img = 0x0010,

        [Description("All Files|*.*")]
        others = 0x0020,
        [Description("Preset File|*.pst")]
        pst = 0x0020,
        [Description("Clash File|*.cla")]
        cla = 0x0040,
        [Description("png Image|*.png")]
        png = 0x0080,
        [Description("Html Page|*.html")]
        html = 0x0100,
        [Description("Dynamo Script|*.dyn")]
        dyn = 0x0200,
        [Description("Excel file|*.xlsx")]
        xlsx = 0x0400
    }
}
