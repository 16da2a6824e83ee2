/*
 * Abstract model type that adds a thumbnail byte array to the shared core fields.
 */
namespace Daldevik.Database.Abstracts
{
    public abstract class AbsPhoto : AbsCore
    {
        protected AbsPhoto() : base()
        {
        }
        protected AbsPhoto(string name, string code) : base(name, code)
        {
        }
        #region Data Members

        public byte[] Thumbnail { get; set; }
        #endregion
    }
}
