/*
 * Entered with the device the search returned. Enter wraps it in a DynamicPlatformDevice and
 * stores it as the manager's current device; the first Process then sends a level pose and moves
 * on to Running.
 */
using MotionPlatform;
using Solvira.Utility;

namespace Solvira.Device.Platform.Internal.MotionVR
{
    /// <summary>
    /// Opens the platform just found, makes it the current device and brings it to level.
    /// </summary>
    public class MotionVRState_Initialization : StateMachine.State
    {
        private readonly MotionPlatformDevice _platform;

        public MotionVRState_Initialization(MotionPlatformDevice platform)
        {
            _platform = platform;
        }

        public override void Enter()
        {
            SolviraPackageDebug.Log("Motion platform detected", "Initialization", new[] { "MotionVR" });
            // Must happen before Process, which sends through this device; from here on the
            // manager's static API sees it.
            MotionVR_Manager.CurrentDynamicPlatformDevice = new DynamicPlatformDevice(_platform);
        }

        public override StateMachine.State Process()
        {
            MotionVR_Manager.CurrentDynamicPlatformDevice.Send(new LogicalModifiers(0, 0, 0));
            return new MotionVRState_Running();
        }

        public override int GetStateID()
        {
            return (int)State.Initialization;
        }
    }
}
