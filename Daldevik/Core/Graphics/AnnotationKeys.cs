/*
 * Lists annotation properties as distinct single-bit values that can be combined with OR; where
 * present, Description holds the short PDF dictionary key, such as T for Author.
 */
using System.ComponentModel;

namespace Daldevik.Core.Graphics
{
    public enum AnnotationKeys
    {
        #region Binding
        [Description("T")]          Author = 0x01,
        Contents = 0x02,
        [Description("NM")]         UniqueID = 0x04,
        CreationDate = 0x08,
        [Description("M")]          ModifiedDate = 0x10,
        [Description("Subj")]       Subject = 0x20,
        Subtype = 0x40,
        [Description("CA")]         Transparency = 0x80,
        [Description("BM")]         BlendingMode = 0x1000,
        [Description("OC")]         Layer = 0x100,
        IT = 0x200,
        State = 0x0400,
        StateModel = 0x0800
        #endregion
    }
}
