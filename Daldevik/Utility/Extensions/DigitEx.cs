/*
 * Rounds a double to a given count of decimals; Math.Round's default midpoint-to-even rule makes
 * 2.5 round to 2.
 */
using System;

namespace Daldevik.Utility.Extensions
{
    public static class DigitEx
    {
        public static double Round(this double value, int precision = 0)
        {
            return Math.Round(value, precision);
        }
    }
}
