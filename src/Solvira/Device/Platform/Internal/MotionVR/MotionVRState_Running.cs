/*
 * The steady state of the platform. Process makes no move itself and only watches, returning
 * itself each frame while no shutdown is asked and the device stays connected.
 */
using Solvira.Utility;

namespace Solvira.Device.Platform.Internal.MotionVR
{
    /// <summary>
    /// The platform takes modifiers. A shutdown moves to Closure, a lost link to ConnectionLost.
    /// </summary>
    public class MotionVRState_Running : StateMachine.State
    {
        public override void Enter()
        {
            SolviraPackageDebug.Log("Enter State_Running", "", new[] { "MotionVR" });
        }

        public override StateMachine.State Process()
        {
            // Shutdown is checked first, so Closure still gets to level the platform even if the
            // link drops in the same frame.
            if (MotionVR_Manager.IsShutdownInProgress())
            {
                return new MotionVRState_Closure();
            }
            if (!MotionVR_Manager.CurrentDynamicPlatformDevice.IsConnected)
            {
                return new MotionVRState_ConnectionLost();
            }
            return this;
        }

        public override int GetStateID()
        {
            return (int)State.Running;
        }
    }
}
