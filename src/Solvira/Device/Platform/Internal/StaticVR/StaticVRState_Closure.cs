/*
 * Shuts the plates down. Enter stops data flow on both plates and starts a short timer, Process
 * quits the state machine once the timer passes duration, and Exit closes both plates. A missing
 * plate, or a current device of another type, is skipped.
 */
using System.Diagnostics.Tracing;
using System.IO.Ports;
using UnityEngine;
using Solvira.Device.Platform.Internal.StaticVR;
using Solvira.PatientManager.Settings;
using Solvira.Utility;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class StaticVRState_Closure : StaticVRState
    {
        public override void Enter()
        {
            SolviraPackageDebug.Log(
                "Enter State_Closure",
                "",
                StaticVR_Manager.Verbose,
                new[] { "StaticVR" });

            // GetLeftPlatform may already close a plate that reports inactive, and then
            // StopDataFlow is skipped.
            KFORCEPlate leftPlatform = (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)?.GetLeftPlatform();
            if (leftPlatform != null)
            {
                leftPlatform.StopDataFlow();
            }

            KFORCEPlate rightPlatform = (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)?.GetRightPlatform();
            if (rightPlatform != null)
            {
                rightPlatform.StopDataFlow();
            }

            timer = new Stopwatch();
            timer.Start();

            base.Enter();
        }

        public override StateMachine.State Process()
        {
            // Once duration (0.1 s) has passed, the machine quits with code 7; until then the base
            // Process runs.
            if (timer.Elapsed.TotalSeconds > duration)
            {
                return new StateMachine.Quit(7);
            }
            return base.Process();
        }
        public override void Exit()
        {
            SolviraPackageDebug.Log(
                "Exit State_Closure",
                "",
                StaticVR_Manager.Verbose,
                new[] { "StaticVR" });
            (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)?.CloseLeftPlatform();
            (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)?.CloseRightPlatform();
            base.Exit();
        }

        public override int GetStateID()
        {
            return (int)StaticVR_Manager.State.Closure;
        }

        /// <summary>
        /// Seconds to wait after stopping data flow before quitting.
        /// </summary>
        protected float duration = 0.1f;
        protected Stopwatch timer;
    }
}
