/*
 * Lets a test compare tuples of numbers element by element within a tolerance.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TechnicalTweaks.Tests
{
    /// <summary>Compares tuples of floats to three decimals.</summary>
    public class Close : IEqualityComparer<ITuple>
    {
        public bool Equals(ITuple a, ITuple b)
        {
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++)
                if (System.Math.Abs(System.Convert.ToDouble(a[i]) - System.Convert.ToDouble(b[i])) > 5e-4) return false;
            return true;
        }

        /// <summary>
        /// A constant hash leaves every decision to Equals.
        /// </summary>
        public int GetHashCode(ITuple t) => 0;
    }
}
