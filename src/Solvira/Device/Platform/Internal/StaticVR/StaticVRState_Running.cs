/*
 * Runs while both plates stream data. Enter reports the detection to DeviceSettings and clears the
 * error flag. Each Process call checks for shutdown, the error flag and data flow before
 * refreshing the device's CoP, and any failure, including an exception thrown while reading, leads
 * to ConnectionLost, which searches again.
 */
using Solvira.Device;
using Solvira.Device.Platform.Internal.StaticVR;
using Solvira.PatientManager.Settings;
using Solvira.Utility;
namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class StaticVRState_Running : StaticVRState
    {
        public override void Enter()
        {
            SolviraPackageDebug.Log(
                "Enter State_Running",
                "",
                StaticVR_Manager.Verbose,
                new[] { "StaticVR" });

            DeviceSettings.StaticVRDetected();

            detectedError = false;

            base.Enter();
        }

        public override StateMachine.State Process()
        {
            if (StaticVR_Manager.IsShutdownInProgress())
            {
                return new StaticVRState_Closure();
            }

            // Enter clears detectedError; when it is set, the machine goes to ConnectionLost
            // before any read.
            if (detectedError)
            {
                SolviraPackageDebug.LogError(
                    "Connection Lost",
                    "Error detected on enter state",
                    new[] { "StaticVR" });
                return new StaticVRState_ConnectionLost();
            }

            try
            {
                // If the current device is not a plate device, the cast gives null and the call
                // throws, which the catch turns into ConnectionLost.
                bool dataFlowStatus = (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates).IsDataFlow();
                if (dataFlowStatus == false)
                {
                    SolviraPackageDebug.LogError(
                        "Connection Lost",
                        "Data flow was stopped",
                        new[] { "StaticVR" });
                    return new StaticVRState_ConnectionLost();
                }

                // Compute CoP only when platforms are reading a value
                (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates).GetCoPFromKFORCEPlates();

            }
            catch (System.Exception e)
            {
                // Any exception from checking or reading the plates is logged and handled as a
                // lost connection rather than leaving the state machine.
                SolviraPackageDebug.LogException(
                "Exception catched during communication process",
                e,
                new[] { "StaticVR" });
                return new StaticVRState_ConnectionLost();
            }

            return base.Process();
        }   

        public override void Exit()
        {
            SolviraPackageDebug.Log(
                "Exit State_Running",
                "",
                StaticVR_Manager.Verbose,
                new[] { "StaticVR" });
            base.Exit();
        }

        public override int GetStateID()
        {
            return (int)StaticVR_Manager.State.Running;
        }

        protected bool detectedError;
    }
}
