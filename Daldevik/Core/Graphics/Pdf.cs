/*
 * Defines two enums: whether a PDF item is a page or an annotation, and a set of PDF entry names.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Ink;
using Daldevik.Utility;
using System.Text.RegularExpressions;
using Daldevik.Utility.Extensions;
using PDFLib;
using SvgConverter;

namespace Daldevik.Core.Graphics
{
    public enum PdfItemType
    {
        Page,
        Annot
    }

    /// <summary>
    /// Where the key differs from the member name, Description holds it, for example NM for AnnotId
    /// and IRT for GroupReference; the other members carry no Description.
    /// </summary>
    public enum PdfNames
    {
        PageLabels,
        Limits,
        Nums,
        [Description("P")]
        PageTitle,
        Pages,
        Kids,
        Annots,
        [Description("NM")]
        AnnotId,
        Subtype,
        [Description("T")]
        Author,
        Contents,
        [Description("OC")]
        Layer,
        Name,
        [Description("M")]
        ModifiedDate,
        [Description("IRT")]
        GroupReference,
        [Description("RT")]
        Group,
        [Description("Subj")]
        Subject,
        State,
        StateModel,
        BSIColumnData,
        DisplayOrder,
        [Description("BM")]
        BlendingMode,
        BSIAnnotColumns,
        S,
        Type
    }
}
