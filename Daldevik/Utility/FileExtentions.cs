/*
 * Lists file types as single-bit values, and the kinds of project folder.
 */
using System;
using System.ComponentModel;

namespace Daldevik.Utility
{
    #region DEFINES

    /// <summary>
    /// File types that have supported <see cref="Converter"/> in <see cref="StreamManagement"/>
    /// </summary>
    public enum FileExtension
    {
        /// <summary>
        /// Each Description is a file-dialog filter pair, a label and then a pattern, separated by
        /// a vertical bar.
        /// </summary>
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

        /// <summary>
        /// pst takes 0x0800 although it is listed before cla; all the values remain distinct bits.
        /// </summary>
        [Description("Preset File|*.pst")]
        pst = 0x0800,

        [Description("Clash File|*.cla")]
        cla = 0x0040,

        [Description("png Image|*.png")]
        png = 0x0080,

        [Description("Html Page|*.html")]
        html = 0x0100,

        [Description("Dynamo Script|*.dyn")]
        dyn = 0x0200,

        [Description("Excel file|*.xlsx")]
        xlsx = 0x0400,
    }

    public enum Folders
    {
        #region Binding
        Projects,
        PDF,
        Images,
        others
        #endregion
    }
    #endregion
}
