namespace Daldevik.Core.Graphics
{
	/// <summary>
	/// Blending mode applied to a PDF annotation.
	/// </summary>
	public enum BlendingMode
	{
		Normal,
		Multiply
	}
}
