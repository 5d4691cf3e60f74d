/*
 * A state of the motion platform machine that logs a warning on entry. Each Process then returns a
 * new Running state once the current device reports connected, or itself to keep waiting.
 */
using Solvira.Utility;

namespace Solvira.Device.Platform.Internal.MotionVR
{
    /// <summary>
    /// Waits for the current platform to come back, then runs again.
    /// </summary>
    public class MotionVRState_ConnectionLost : StateMachine.State
    {
        public override void Enter()
        {
            SolviraPackageDebug.LogWarning("Connection lost", "Waiting for the motion platform...", true, new[] { "MotionVR" });
        }

        public override StateMachine.State Process()
        {
            // Checked before the connection, so a quit asked during the outage ends the machine
            // instead of resuming the platform.
            if (MotionVR_Manager.IsShutdownInProgress())
            {
                return new StateMachine.Quit(0);
            }
            if (MotionVR_Manager.CurrentDynamicPlatformDevice.IsConnected)
            {
                return new MotionVRState_Running();
            }
            return this;
        }

        public override int GetStateID()
        {
            return (int)State.ConnectionLost;
        }
    }
}
