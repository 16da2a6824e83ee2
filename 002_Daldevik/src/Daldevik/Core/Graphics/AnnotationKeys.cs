using System.ComponentModel;

namespace Daldevik.Core.Graphics
{
    /// <summary>
    /// The values are bit flags. Transparency and BlendingMode share 0x80, so they cannot be told
    /// apart by value.
    /// </summary>
    public enum AnnotationKeys
    {
        /// <summary>
        /// The descriptions hold the PDF dictionary key names for the annotation entries.
        /// </summary>
        [Description("T")]
        Author = 0x00000001,
        Contents = 0x00000002,
        [Description("NM")]
        UniqueID = 0x00000004,

        //This annotation’s creation date
        CreationDate = 0x00000008,
        [Description("M")]
        ModifiedDate = 0x00000010,

        [Description("Subj")]
        Subject = 0x00000020,
        Subtype = 0x00000040,
        [Description("CA")]
        Transparency = 0x00000080,
        [Description("BM")]
        BlendingMode = 0x00000080,

        //This annotation’s layer
        [Description("OC")]
        Layer = 0x00000100,
        IT = 0x0000200,

        State = 0x00000400,
        StateModel = 0x00000800,
    }


}
