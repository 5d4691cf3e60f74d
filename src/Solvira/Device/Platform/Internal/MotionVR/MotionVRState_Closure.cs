using System.Diagnostics;
using Solvira.Utility;

namespace Solvira.Device.Platform.Internal.MotionVR
{
    /// <summary>
    /// Shutdown: eases the platform from its last modifiers back to level over 2 s, then quits
    /// the application. The platform still counts as running meanwhile.
    /// </summary>
    public class MotionVRState_Closure : StateMachine.State
    {
        private const float Duration = 2;
        private LogicalModifiers _from;
        private Stopwatch _timer;

        public override void Enter()
        {
            SolviraPackageDebug.Log("Enter State_Closure", "Bringing the platform back to level", new[] { "MotionVR" });
            _from = MotionVR_Manager.CurrentDynamicPlatformDevice.LastSent;
            _timer = Stopwatch.StartNew();
        }

        public override StateMachine.State Process()
        {
            float t = (float)_timer.Elapsed.TotalSeconds / Duration;
            MotionVR_Manager.CurrentDynamicPlatformDevice.Send(LogicalModifiers.Lerp(_from, new LogicalModifiers(0, 0, 0), t));
            if (t >= 1 || !MotionVR_Manager.CurrentDynamicPlatformDevice.IsConnected)
            {
                return new StateMachine.Quit(0);
            }
            return this;
        }

        public override int GetStateID()
        {
            return (int)State.Running;
        }
    }
}
