using System;
using UnityEngine;

namespace Solvira.Device.Platform.Internal
{
    /// <summary>
    /// A pose of the motion platform in logical units, each in [-1, 1]: Pitch is front (+) or
    /// rear (-), Roll is right (+) or left (-), Heave is top (+) or bottom (-).
    /// </summary>
    [Serializable]
    public struct LogicalModifiers
    {
        public float Pitch;
        public float Roll;
        public float Heave;

        public LogicalModifiers(float pitch, float roll, float heave)
        {
            Pitch = pitch;
            Roll = roll;
            Heave = heave;
        }

        /// <summary>
        /// Component-wise interpolation from a to b, t clamped to [0, 1].
        /// </summary>
        public static LogicalModifiers Lerp(LogicalModifiers a, LogicalModifiers b, float t)
        {
            return new LogicalModifiers(Mathf.Lerp(a.Pitch, b.Pitch, t), Mathf.Lerp(a.Roll, b.Roll, t), Mathf.Lerp(a.Heave, b.Heave, t));
        }

        public override string ToString()
        {
            return $"(pitch {Pitch:F2}, roll {Roll:F2}, heave {Heave:F2})";
        }
    }
}
