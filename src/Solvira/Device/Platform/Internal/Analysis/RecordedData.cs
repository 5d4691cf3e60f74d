using System;
using UnityEngine;

namespace Solvira.Device.Platform.Internal.Analysis
{
    /// <summary>
    /// One frame of a recording: the CoP normalised (AU) and in mm, the logical modifiers sent to
    /// the platform and the head camera's local pose (m).
    /// </summary>
    public class RecordedData
    {
        public DateTime date;
        public Vector2 staticVRCoG;
        public Vector2 staticVRRealCoG;
        public LogicalModifiers motionVRLogicialModifiers;
        public float motionVRPlusSurge;
        public Vector3 cameraLocalPosition;
        public Quaternion cameraLocalRotation;

        /// <summary>
        /// Field-wise interpolation from a (t = 0) to b (t = 1); the rotation too, component by
        /// component, which is close enough between neighbouring frames.
        /// </summary>
        public static RecordedData Lerp(RecordedData a, RecordedData b, float t)
        {
            return new RecordedData
            {
                date = a.date + TimeSpan.FromTicks((long)((b.date - a.date).Ticks * (double)t)),
                staticVRCoG = Vector2.Lerp(a.staticVRCoG, b.staticVRCoG, t),
                staticVRRealCoG = Vector2.Lerp(a.staticVRRealCoG, b.staticVRRealCoG, t),
                motionVRLogicialModifiers = LogicalModifiers.Lerp(a.motionVRLogicialModifiers, b.motionVRLogicialModifiers, t),
                motionVRPlusSurge = Mathf.Lerp(a.motionVRPlusSurge, b.motionVRPlusSurge, t),
                cameraLocalPosition = Vector3.Lerp(a.cameraLocalPosition, b.cameraLocalPosition, t),
                cameraLocalRotation = new Quaternion(Mathf.Lerp(a.cameraLocalRotation.x, b.cameraLocalRotation.x, t), Mathf.Lerp(a.cameraLocalRotation.y, b.cameraLocalRotation.y, t), Mathf.Lerp(a.cameraLocalRotation.z, b.cameraLocalRotation.z, t), Mathf.Lerp(a.cameraLocalRotation.w, b.cameraLocalRotation.w, t)),
            };
        }
    }
}
