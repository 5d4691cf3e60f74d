using UnityEngine;
using Solvira.Device.Platform.Internal;

namespace Solvira.Device.Platform
{
    public static class MotionVR
    {
        /// <summary>
        /// Gets the last modifiers sent
        /// </summary>
        public static LogicalModifiers GetModifiers()
        {
            return MotionVR_Manager.GetSentModifiers();
        }

        /// <summary>
        /// Sends the modifiers to the motion platform (will be transformed to hardware modifiers, and sent to the target motion platform)
        /// </summary>
        /// <param name="modifiers"> values between [-1.0, 1.0] </param>
        public static void SendModifiers(LogicalModifiers modifiers)
        {
            MotionVR_Manager.SendModifiers(modifiers);
        }

        /// <summary>
        /// Sends the raw (uncompensated) modifiers to the motion platform (will be transformed to hardware modifiers, and sent to the target motion platform)
        /// </summary>
        /// <param name="rawModifiers"> values between [-1.0, 1.0]</param>
        public static void SendRawModifiers(LogicalModifiers rawModifiers)
        {
            MotionVR_Manager.SendRawModifiers(rawModifiers);
        }

        /// <summary>
        /// Returns true if the motion platform is found else returns false.
        /// </summary>
        public static bool IsFound()
        {
            return MotionVR_Manager.IsFound();
        }

        /// <summary>
        /// Returns true if the motion platform is found and ready, else returns false.
        /// </summary>
        public static bool IsReady()
        {
            return MotionVR_Manager.IsReady();
        }
    }
}
