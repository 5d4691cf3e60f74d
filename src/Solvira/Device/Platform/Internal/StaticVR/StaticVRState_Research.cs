/*
 * Searches the serial ports for the two plates. Enter closes leftover searches and starts a timer.
 * Each Process call moves to Closure on shutdown, gives up with Stop(1) after the timeout when
 * usage is optional, and moves to Running once both plates hold open ports. Otherwise it starts a
 * KFORCEResearch on each candidate port that has no search open. The searches report back through
 * the callbacks, which close a failed search or pass its serial port to the current device as the
 * left or right plate; Exit closes all searches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.IO.Ports;
using System.Linq;
using UnityEngine;
using Solvira.Device.Platform.Internal.StaticVR;
using Solvira.PatientManager.Settings;
using Solvira.Utility;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class StaticVRState_Research : StaticVRState
    {
        public override void Enter()
        {
            SolviraPackageDebug.Log(
                "Enter State_Research",
                "",
                StaticVR_Manager.Verbose,
                new[] { "StaticVR" });

            // Leftover searches are closed so the port scan starts fresh.
            KFORCEResearch.CloseAll();
            duration = 15;
            timer = new Stopwatch();
            timer.Start();

            base.Enter();

            // Check if we have two COM port to work with
            string[] portNames = GetPossiblePortNames(blackList);

            // Fewer than two ports only logs a warning here; Process keeps waiting.
            if (portNames.Length < 2)
            {
                SolviraPackageDebug.LogWarning(
                    "Can't find enought device connected to the computer (" + portNames.Length + "/2)",
                    "Waiting for connection...",
                    StaticVR_Manager.Verbose,
                    new[] { "StaticVR" });
            }
        }

        public override StateMachine.State Process()
        {
            if (StaticVR_Manager.IsShutdownInProgress())
            {
                return new StaticVRState_Closure();
            }

            // The timeout applies only when usage is optional; otherwise the search continues with
            // no time limit.
            if (PersistentSingleton<StaticVR_Manager>.Instance.usage == Usage.Optionnal)
            {
                TimeSpan elapsed = timer.Elapsed;

                if (elapsed.TotalSeconds > duration)
                {
                    SolviraPackageDebug.LogWarning(
                        "Timeout",
                        "Can't find the platforms.",
                        StaticVR_Manager.Verbose,
                        new[] { "StaticVR" });

                    return new StateMachine.Stop(1);
                }
            }

            ForcePlateDevice_KFORCEPlates device = StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates;
            // Both plates must exist and have open ports; GetLeftPlatform also drops a plate that
            // reports inactive.
            if (device?.GetLeftPlatform()?.GetSerialPort()?.IsOpen == true)
            {
                if (device?.GetRightPlatform()?.GetSerialPort()?.IsOpen == true)
                {
                    return new StaticVRState_Running();
                }
            }
            // Check if we have two COM port to work with
            string[] portNames = GetPossiblePortNames(blackList);
            // With fewer than two candidate ports, no search starts on this step.
            if (portNames.Length < 2)
            {
                return base.Process();
            }
            // Remove opened port from tested port, since we already search on them.
            List<string> list = portNames.ToList().FindAll(x => KFORCEResearch.OpenedOnPort(x) == false);
            string[] portsToSearch = list.ToArray();

            SolviraPackageDebug.Log($"Searching for platforms on COM ports",
                $"Start thread on ports : {string.Join(", ", portsToSearch)}\n" +
                $"Skip searching on already opened ports : {string.Join(", ", portNames.ToList().FindAll((x) => KFORCEResearch.OpenedOnPort(x)))}",
                StaticVR_Manager.Verbose,
                new[] { "StaticVR" });

            // Ports that still have a search open are skipped, so repeated calls only add searches
            // for ports that have no search open.
            foreach (string portName in portsToSearch)
            {
                // Check if we don't have a research on this port now.
                if (KFORCEResearch.OpenedOnPort(portName))
                {
                    SolviraPackageDebug.Log($"Already onpened port {portName}", "", StaticVR_Manager.Verbose, new[] { "StaticVR" });
                    continue;
                }

                SolviraPackageDebug.Log($"Search on port {portName}", "", StaticVR_Manager.Verbose, new[] { "StaticVR" });
                KFORCEResearch research = new KFORCEResearch(portName, InvalidPortCallback, LeftPlatformFoundCallback, RightPlatformFoundCallback);
                research.Start();
            }

            return base.Process();
        }

        /// <summary>
        /// Drops each port whose name ends with a blacklist entry, then removes duplicates; for
        /// example, COM3, COM4 and COM9 give COM3 and COM4. Walking backwards keeps the indices
        /// valid while removing.
        /// </summary>
        protected virtual string[] GetPossiblePortNames(string[] blackList)
        {
            List<string> portNames = System.IO.Ports.SerialPort.GetPortNames().ToList();

            for (int i = portNames.Count - 1; i >= 0; i--)
            {
                if (blackList.ToList().Find(blackListedPortName => portNames[i].EndsWith(blackListedPortName)) != null)
                {
                    portNames.RemoveAt(i);
                }
            }

            return portNames.Distinct().ToArray();
        }

        public override void Exit()
        {
            SolviraPackageDebug.Log(
                "Exit State_Research",
                "",
                StaticVR_Manager.Verbose,
                new[] { "StaticVR" });
            KFORCEResearch.CloseAll();
            base.Exit();
        }

        public override int GetStateID()
        {
            return (int)StaticVR_Manager.State.Research;
        }

        /// <summary>
        /// Closes only the failed search; the state itself does not change.
        /// </summary>
        protected virtual void InvalidPortCallback(KFORCEResearch research, Exception e)
        {
            research.Close();
        }

        /// <summary>
        /// Passes the found port to the current device, which closes and replaces any previous left
        /// plate. Current is null if the device is of another type, and the call then throws.
        /// </summary>
        protected virtual void LeftPlatformFoundCallback(KFORCEResearch research)
        {
            SolviraPackageDebug.Log("Left platform detected", $"Found on port {research.GetPortName()}", new[] { "StaticVR" });
            SerialPort serialPort = research.GetSerialPort();
            ForcePlateDevice_KFORCEPlates.Current.InitializeLeftPlatform(serialPort);
        }
        protected virtual void RightPlatformFoundCallback(KFORCEResearch research)
        {
            SolviraPackageDebug.Log("Right platform detected", $"Found on port {research.GetPortName()}", new[] { "StaticVR" });
            SerialPort serialPort = research.GetSerialPort();
            ForcePlateDevice_KFORCEPlates.Current.InitializeRightPlatform(serialPort);
        }

        /// <summary>
        /// Seconds before an optional search gives up; Enter resets this to 15, and ConnectionLost
        /// raises it after that.
        /// </summary>
        protected float duration = 15;
        protected Stopwatch timer;
        /// <summary>
        /// Port name suffixes that are never searched.
        /// </summary>
        protected string[] blackList = new string[] { "COM8", "COM9"};
    }
}
