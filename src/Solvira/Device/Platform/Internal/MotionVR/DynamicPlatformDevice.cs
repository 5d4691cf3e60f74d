using MotionPlatform;

namespace Solvira.Device.Platform.Internal.MotionVR
{
    /// <summary>
    /// The motion platform found by the search. It turns logical modifiers into hardware ones
    /// (pitch and roll in degrees, heave in millimetres) and keeps the last ones sent.
    /// </summary>
    public class DynamicPlatformDevice
    {
        /// <summary>
        /// Logical 1 is 12° of pitch or roll and 75 mm of heave.
        /// </summary>
        private const float MaxAngle = 12f;
        private const float MaxHeave = 75f;

        private readonly MotionPlatformDevice _platform;

        public DynamicPlatformDevice(MotionPlatformDevice platform)
        {
            _platform = platform;
        }

        public bool IsConnected => _platform.IsConnected;

        public LogicalModifiers LastSent { get; private set; }

        /// <summary>
        /// The amplitude factors in force on this device.
        /// </summary>
        public float FactorFront => MotionVR_Manager.FactorFront;
        public float FactorRear => MotionVR_Manager.FactorRear;
        public float FactorLeft => MotionVR_Manager.FactorLeft;
        public float FactorRight => MotionVR_Manager.FactorRight;

        public void Send(LogicalModifiers modifiers)
        {
            LastSent = modifiers;
            _platform.SetPose(modifiers.Pitch * MaxAngle, modifiers.Roll * MaxAngle, modifiers.Heave * MaxHeave);
        }
    }
}
