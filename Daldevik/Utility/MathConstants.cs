namespace Daldevik.Utility
{
    public static class MathConstants
    {
        const double MMPerInch = 25.4;

        /// <summary>
        /// Pixels per millimetre at the given resolution in dots per inch, e.g. 72 DPI gives about
        /// 2.83.
        /// </summary>
        public static double MMToPixel(double dpi)
        {
            return dpi / MMPerInch;
        }
    }
}
