using System;
using System.Collections.Generic;

namespace Solvira.Math.SpecialStructures
{
    /// <summary>
    /// Time-stamped samples, at most a given number, averaged over the last seconds with linear
    /// weights: a sample just taken weighs the whole duration, one as old as the duration nothing.
    /// T needs the + and * float operators (e.g. Vector2).
    /// </summary>
    public class TimeScaledAverage<T>
    {
        private readonly int _capacity;
        private readonly List<KeyValuePair<T, DateTime>> _samples = new List<KeyValuePair<T, DateTime>>();

        public TimeScaledAverage(int capacity)
        {
            _capacity = capacity;
        }

        public void AddValue(T value)
        {
            _samples.Add(new KeyValuePair<T, DateTime>(value, DateTime.Now));
            if (_samples.Count > _capacity)
            {
                _samples.RemoveAt(0);
            }
        }

        /// <summary>
        /// For example, over 1 s, samples 0.5 s and 0 s old weigh 0.5 and 1. With no weight left
        /// (no sample newer than the duration), the newest sample is returned, or default when empty.
        /// </summary>
        public T GetLinearSmoothAvg(float duration)
        {
            DateTime now = DateTime.Now;
            dynamic sum = default(T);
            float totalWeight = 0f;
            foreach (KeyValuePair<T, DateTime> sample in _samples)
            {
                float weight = duration - (float)(now - sample.Value).TotalSeconds;
                if (weight > 0f)
                {
                    sum += (dynamic)sample.Key * weight;
                    totalWeight += weight;
                }
            }
            if (totalWeight == 0f)
            {
                return _samples.Count > 0 ? _samples[_samples.Count - 1].Key : default;
            }
            return (T)(sum / totalWeight);
        }
    }
}
