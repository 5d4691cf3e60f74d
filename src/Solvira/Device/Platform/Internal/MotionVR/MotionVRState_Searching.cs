/*
 * First state of the motion platform machine. Each Process asks MotionPlatformDevice.Find for a
 * platform and, once one is returned, hands it to a new Initialization state.
 */
using System.Diagnostics;
using MotionPlatform;
using Solvira.Utility;

namespace Solvira.Device.Platform.Internal.MotionVR
{
    /// <summary>
    /// Looks for the motion platform each frame. The search gives up after 15 s only when the
    /// platform is optional; otherwise it repeats until found.
    /// </summary>
    public class MotionVRState_Searching : StateMachine.State
    {
        private const float Timeout = 15;
        private Stopwatch _timer;

        public override void Enter()
        {
            SolviraPackageDebug.Log("Enter State_Searching", "", new[] { "MotionVR" });
            // Timed from Enter, so the 15 s count from when this state begins, not from
            // application start.
            _timer = Stopwatch.StartNew();
        }

        public override StateMachine.State Process()
        {
            if (MotionVR_Manager.IsShutdownInProgress())
            {
                return new StateMachine.Quit(0);
            }

            MotionPlatformDevice platform = MotionPlatformDevice.Find();
            if (platform != null)
            {
                return new MotionVRState_Initialization(platform);
            }

            // A required platform never times out. An optional one ends the machine with Stop once
            // more than 15 s pass without a find, for example at 15.2 s.
            if (PersistentSingleton<MotionVR_Manager>.Instance.usage == Usage.Optionnal && _timer.Elapsed.TotalSeconds > Timeout)
            {
                SolviraPackageDebug.LogWarning("Timeout", "Can't find the motion platform.", true, new[] { "MotionVR" });
                return new StateMachine.Stop(0);
            }

            return this;
        }

        public override int GetStateID()
        {
            return (int)State.Searching;
        }
    }
}
