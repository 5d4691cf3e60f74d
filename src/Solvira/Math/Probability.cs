using System.Collections.Generic;
using UnityEngine;

namespace Solvira.Math
{
    public static class Probability
    {
        /// <summary>
        /// Arithmetic mean of the samples, for example the last CoP samples of a moving average.
        /// </summary>
        public static Vector2 Average(List<Vector2> values)
        {
            Vector2 sum = Vector2.zero;
            foreach (Vector2 value in values)
            {
                sum += value;
            }
            return sum / values.Count;
        }
    }
}
