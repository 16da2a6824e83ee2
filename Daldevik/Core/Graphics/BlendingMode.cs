/*
 * Lists the two blend modes, with Normal as 0 and Multiply as 1.
 */
namespace Daldevik.Core.Graphics
{
    public enum BlendingMode
    {
        #region Binding
        Normal,
        Multiply
        #endregion
    }
}
