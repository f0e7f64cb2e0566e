using System;

namespace ElleLix.Historian.InTouchTagImport
{
    /// <summary>
    /// Provide utility helpers for the .NET UI
    /// </summary>
    internal static class Util
    {
        /// <summary>
        /// Helper check to determine if two double are equal
        /// SYI: See http://msdn.microsoft.com/en-us/library/system.single.equals.aspx
        /// </summary>
        /// <param name="lhs">LHS value to compare</param>
        /// <param name="rhs">RHS value to compare</param>
        /// <returns>True if the double are 'equal'; otherwise, False</returns>
        internal static bool DoubleEq(double lhs, double rhs)
        {
            // Compare with a relative tolerance, so that we scale
            // things appropriately.
            double smallValue = Math.Abs(lhs * 0.00001);
            // The tolerance is relative to lhs only, 0.001 percent of its magnitude. For lhs
            // 100000 it is 1, so 100000.8 counts as equal. For lhs 0 the tolerance is 0, so only
            // an exact 0 matches, and swapping the arguments can change the result.
            return Math.Abs(lhs - rhs) <= smallValue;
        }
    }
}
