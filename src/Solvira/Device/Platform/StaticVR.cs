using UnityEngine;
using Solvira.Device.Platform.Internal;

namespace Solvira.Device.Platform
{
    public static class StaticVR
    {
        /// <summary> Returns the last sent point of the force plate</summary>
        public static Vector2 GetCoP()
        {
            return StaticVR_Manager.GetCoP();
        }

        /// <summary> Returns the last sent point of the force plate without normalizing value on the size of the support</summary>
        public static Vector2 GetRealCoP()
        {
            return StaticVR_Manager.GetRealCoP();
        }

        /// <summary>
        /// Height is multiplied by 1000 and by 0.5527, giving a length in the same units as the
        /// center of pressure. Y is the vertical leg of a right triangle whose hypotenuse is that
        /// length. When the offset is longer than that length, the square root gives NaN.
        /// </summary>
        public static Vector3 GetRealCoG(float patientHeight)
        {
            Vector2 realCop = GetRealCoP();
            return new Vector3(realCop.x, Mathf.Sqrt(Mathf.Pow(1000 * patientHeight * 0.5527f, 2) - Mathf.Pow(realCop.magnitude, 2)), realCop.y);
        }

        /// <summary> Returns the weight currently read on the main force plate</summary>
        public static float GetWeight()
        {
            return StaticVR_Manager.GetWeight();
        }

        /// <summary>
        /// True when the manager does not flag the current weight reading as inconsistent.
        /// </summary>
        public static bool HasConsistentWeight()
        {
            return !StaticVR_Manager.InconsistantWeight();
        }

        /// <summary> Returns true if the staticVR force plate is found else false </summary>
        public static bool IsFound()
        {
            return StaticVR_Manager.IsFound();
        }

        /// <summary> Returns true if the staticVR force plate is found and ready else false </summary>
        public static bool IsReady()
        {
            return StaticVR_Manager.IsReady();
        }

        /// <summary>
        /// Gives zero when no force plate device is current.
        /// </summary>
        public static Vector2 GetSize()
        {
            return StaticVR_Manager.CurrentForcePlateDevice?.GetSize() ?? Vector2.zero;
        }
    }
}
