/*
 * Drives a pair of serial force plates, left and right, through a state machine and merges their
 * readings into one centre of pressure (CoP) and one weight. Update steps the machine that
 * Activate creates. Its states find the plates on COM ports and pass their serial ports to
 * InitializeLeftPlatform and InitializeRightPlatform. While running, the states call
 * GetCoPFromKFORCEPlates on each step, which refreshes the raw, smoothed and flexible-mode CoP
 * fields that the getters read. The plate references are the shared state: the getters close and
 * drop a plate that reports inactive, and Initialize, ForcedClosure and the closure state release
 * the plates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.IO.Ports;
using System.Linq;
using Solvira;
using Solvira.Math.SpecialStructures;
using Solvira.Tools;
using Solvira.Utility;
using UnityEngine;

using Debug = UnityEngine.Debug;
using KFORCEPlates = Solvira.Device.Platform.Internal.StaticVR;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class ForcePlateDevice_KFORCEPlates : ForcePlateDevice_Base
    {
        public const string KFORCEPlateL = "KFORCEPlateL";
        public const string KFORCEPlateR = "KFORCEPlateR";

        /// <summary>
        /// Current plate objects. They are null until a search callback passes in a port, and are
        /// set back to null by the Close methods or when a getter finds the plate inactive.
        /// </summary>
        protected KFORCEPlate _leftPlatform;
        protected KFORCEPlate _rightPlatform;
        /// <summary>
        /// The Close methods never reset these CoP values; only GetCoPFromKFORCEPlates rewrites
        /// them, so they keep their last values whenever the running state is not calling it. Raw
        /// comes from unfiltered plate readings and smoothed from time-based readings, and the two
        /// flexible-mode values are derived from those.
        /// </summary>
        protected Vector2 _rawCoP;
        protected Vector2 _smoothedCoP;
        protected Vector2 _flexibleModeCoP;
        protected Vector2 _oldFlexibleModeCoP;
        /// <summary>
        /// Created lazily on the first CoP computation.
        /// </summary>
        protected TimeScaledAverage<Vector2> _flexibleModeCoPAverage;

        /// <summary>
        /// Null when the manager's current device is not of this type or a subclass, so callers
        /// must check it.
        /// </summary>
        public static ForcePlateDevice_KFORCEPlates Current
        {
            get => StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates;
        }

        /// <summary>
        /// Sets the geometry from the project's staticVR settings and uses the defaults when any
        /// link in the chain is null. Subclasses call this and then overwrite the values with their
        /// own settings.
        /// </summary>
        public override void Start()
        {
            base.Start();
            _platformModelSettings.platformSize = Projects.GetProject()?.PackageData?.staticVR_staticVRSettings?.platformSize ?? new Vector2(215f, 360f);
            _platformModelSettings.platformSpace = Projects.GetProject()?.PackageData?.staticVR_staticVRSettings?.platformSpace ?? new Vector2(277f, 0f);
        }

        public override void Initialize()
        {
            base.Initialize();
            _platformModelSettings.platformSize = Projects.GetProject()?.PackageData?.staticVR_staticVRSettings?.platformSize ?? new Vector2(215f, 360f);
            _platformModelSettings.platformSpace = Projects.GetProject()?.PackageData?.staticVR_staticVRSettings?.platformSpace ?? new Vector2(277f, 0f);
            // Until this runs, coefficient stays Vector2.one, so the scaled CoP getters return
            // unscaled values.
            coefficient = Projects.GetProject()?.PackageData?.staticVR_staticVRSettings?.coefficent ?? new Vector2(1.340599f, 1.512605f);

            // Closing the plates here leaves the state machine to find them again, so no port is
            // left open without its plate.
            CloseLeftPlatform();
            CloseRightPlatform();
        }

        public override void Update()
        {
            // Each call advances the state machine by one step, so state changes and CoP updates
            // happen at the caller's update rate. Nothing happens while usage is Disabled or
            // before Activate has created the machine.
            if (PersistentSingleton<StaticVR_Manager>.Instance.usage == Usage.Disabled || _stateMachine == null)
            {
                return;
            }
            _stateMachine.Process();
        }
        public override void Activate()
        {
            SolviraPackageDebug.Log(
                "Activate device",
                "KFORCE Plates",
                StaticVR_Manager.Verbose,
                new[] { "StaticVR" });

            // A new machine that starts in research replaces any existing one when the manager is
            // not found; otherwise an existing machine is kept.
            if (_stateMachine == null || StaticVR_Manager.IsFound() == false)
            {
                _stateMachine = new StateMachine(new StaticVRState_Research());
            }
        }

        /// <summary>
        /// Tares only the plates that are active now; the getter closes a plate that reports
        /// inactive, so that plate is skipped.
        /// </summary>
        public override void Tare()
        {
            KFORCEPlate leftPlatform = GetLeftPlatform();
            if (leftPlatform != null)
            {
                leftPlatform.Tare();
            }
            KFORCEPlate rightPlatform = GetRightPlatform();
            if (rightPlatform != null)
            {
                rightPlatform.Tare();
            }
        }

        public override StaticVR_Manager.State GetState()
        {
            return base.GetState();
        }

        /// <summary>
        /// Scales each axis by coefficient. For example, a smoothed CoP of (10, 20) with the
        /// default coefficient (1.340599, 1.512605) gives about (13.41, 30.25).
        /// </summary>
        public override Vector2 GetCoP()
        {
            return new Vector2(_smoothedCoP.x * coefficient.x, _smoothedCoP.y * coefficient.y);
        }

        /// <summary>
        /// Passes the unscaled smoothed CoP to the base RealCoP conversion.
        /// </summary>
        public override Vector2 GetRealCoP()
        {
            return RealCoP(_smoothedCoP);
        }
        /// <summary>
        /// Returns zero unless the state is Running, whatever the plates read.
        /// </summary>
        public override float GetWeight()
        {
            if (GetState() != StaticVR_Manager.State.Running)
            {
                return 0;
            }

            return GetLeftPlatformWeight(PlatformWeightFlag.Total) + GetRightPlatformWeight(PlatformWeightFlag.Total);
        }

        /// <summary>
        /// Reads the plate's weight at the current time. Returns 0 when the plate is missing or has
        /// just been closed as inactive.
        /// </summary>
        public float GetLeftPlatformWeight(PlatformWeightFlag flag)
        {
            KFORCEPlate leftPlatform = GetLeftPlatform();
            if (leftPlatform != null)
            {
                return leftPlatform.GetWeight(DateTime.Now, flag);
            }
            return 0f;
        }
        public Vector2 GetLeftPlatformCoP()
        {
            KFORCEPlate leftPlatform = GetLeftPlatform();
            if (leftPlatform != null)
            {
                return leftPlatform.GetCoP(DateTime.Now);
            }
            return Vector2.zero;
        }

        public float GetRightPlatformWeight(PlatformWeightFlag flag)
        {
            KFORCEPlate rightPlatform = GetRightPlatform();
            if (rightPlatform != null)
            {
                return rightPlatform.GetWeight(DateTime.Now, flag);
            }
            return 0f;
        }

        public Vector2 GetRightPlatformCoP()
        {
            KFORCEPlate rightPlatform = GetRightPlatform();
            if (rightPlatform != null)
            {
                return rightPlatform.GetCoP(DateTime.Now);
            }
            return Vector2.zero;
        }

        /// <summary>
        /// Front and Rear add the matching part of both plates. Left and Right return one whole
        /// plate. Total, or any other flag, adds the two totals.
        /// </summary>
        public float GetWeight(WeightFlag flag)
        {
            if (GetState() != StaticVR_Manager.State.Running)
            {
                return 0;
            }

            switch (flag)
            {
                case WeightFlag.Front:
                    return GetLeftPlatformWeight(PlatformWeightFlag.Front) + GetRightPlatformWeight(PlatformWeightFlag.Front);
                case WeightFlag.Right:
                    return GetRightPlatformWeight(PlatformWeightFlag.Total);
                case WeightFlag.Rear:
                    return GetLeftPlatformWeight(PlatformWeightFlag.Rear) + GetRightPlatformWeight(PlatformWeightFlag.Rear);
                case WeightFlag.Left:
                    return GetLeftPlatformWeight(PlatformWeightFlag.Total);
                case WeightFlag.Total:
                default:
                    return GetLeftPlatformWeight(PlatformWeightFlag.Total) + GetRightPlatformWeight(PlatformWeightFlag.Total);
            }
        }

        public Vector2 GetRawCoP()
        {
            return _rawCoP;
        }

        public override Vector2 GetFlexibleModeCoP()
        {
            return new Vector2(_flexibleModeCoP.x * coefficient.x, _flexibleModeCoP.y * coefficient.y);
        }

        public override Vector2 GetOldFlexibleModeCoP()
        {
            return new Vector2(_oldFlexibleModeCoP.x * coefficient.x, _oldFlexibleModeCoP.y * coefficient.y);
        }

        /// <summary>
        /// This call has a side effect: a plate that reports inactive is closed and dropped, so
        /// later calls return null until a new port is passed in.
        /// </summary>
        internal KFORCEPlate GetLeftPlatform()
        {
            if (_leftPlatform != null && _leftPlatform.IsActive() == false)
            {
                CloseLeftPlatform();
            }
            return _leftPlatform;
        }

        internal KFORCEPlate GetRightPlatform()
        {
            if (_rightPlatform != null && _rightPlatform.IsActive() == false)
            {
                CloseRightPlatform();
            }
            return _rightPlatform;
        }

        /// <summary>
        /// Closes any previous left plate first, so its port is released before the new plate takes
        /// over serialPort.
        /// </summary>
        internal void InitializeLeftPlatform(SerialPort serialPort)
        {
            if (_leftPlatform != null)
            {
                _leftPlatform.Close();
            }
            _leftPlatform = new KFORCEPlate(serialPort, KFORCEPlate.Side.Left);
        }
        internal void InitializeRightPlatform(SerialPort serialPort)
        {
            if (_rightPlatform != null)
            {
                _rightPlatform.Close();
            }
            _rightPlatform = new KFORCEPlate(serialPort, KFORCEPlate.Side.Right);
        }

        internal void CloseLeftPlatform()
        {
            if (_leftPlatform != null)
            {
                _leftPlatform.Close();
                _leftPlatform = null;
            }
        }
        internal void CloseRightPlatform()
        {
            if (_rightPlatform != null)
            {
                _rightPlatform.Close();
                _rightPlatform = null;
            }
        }

        /// <summary>
        /// Sends the command as one byte; START_SOLVIRA_PROTOCOL is also logged with the port name.
        /// </summary>
        internal static void SendMessageToPort(SerialPort serialPort, KFORCEPlates.StaticVRByteCode message)
        {
            if (message == KFORCEPlates.StaticVRByteCode.START_SOLVIRA_PROTOCOL)
            {
                Debug.Log($"START_SOLVIRA_PROTOCOL on port {serialPort.PortName}");
            }
            SendMessageToPort(serialPort, (byte)message);
        }

        /// <summary>
        /// For SET_FREQUENCIES, sends three bytes: the command code and then the two frequencies,
        /// which default to 25 and 75 when args is short. Each arg must be a boxed int, or the cast
        /// throws. Each value is formatted as two hex digits and parsed back, so 50 and 100 become
        /// 0x32 and 0x64. A value above 255 gives more digits, and Convert.ToByte then throws
        /// OverflowException.
        /// </summary>
        internal static void SendMessageToPort(SerialPort serialPort, KFORCEPlates.StaticVRByteCode message, params object[] args)
        {
            if (message == KFORCEPlates.StaticVRByteCode.SET_FREQUENCIES)
            {
                int frequeny25 = args.Length >= 1 ? (int)args[0] : 25;
                int frequeny75 = args.Length >= 2 ? (int)args[1] : 75;

                byte[] GetBytesFromHex(string[] Hex)
                {
                    byte[] GetBytesFromHex = new byte[Hex.Length];
                    for (int i = 0; i < Hex.Length; i++)
                    {
                        GetBytesFromHex[i] = Convert.ToByte(Hex[i], 16);
                    }
                    return GetBytesFromHex;
                }

                byte[] bytes =  GetBytesFromHex(new string[] { ((int)message).ToString("X2"), frequeny25.ToString("X2"), frequeny75.ToString("X2") });

                if (serialPort != null && serialPort.IsOpen)
                {
                    serialPort.Write(bytes, 0, bytes.Length);
                    Debug.Log($"Frequencies set to {frequeny25} Hz and {frequeny75} Hz : {String.Join(" ", bytes.Select(x => x.ToString("X2")))}");
                }
            }
            else
            {
                // Resolves to the overload without params, which sends the single command byte.
                SendMessageToPort(serialPort, message);
            }
        }

        /// <summary>
        /// Writes nothing, and raises no error, when the port is null or closed.
        /// </summary>
        internal static void SendMessageToPort(SerialPort serialPort, byte message)
        {
            byte[] messageBytes = new byte[] { message };

            if (serialPort != null && serialPort.IsOpen)
            {
                serialPort.Write(messageBytes, 0, 1);
            }
        }

        /// <summary>
        /// The running state calls this on each step. ComputeCoP combines each plate's CoP and
        /// total weight into both results; a missing plate adds a zero CoP and zero weight.
        /// </summary>
        internal void GetCoPFromKFORCEPlates()
        {
            // Raw coordinate
            Vector2 leftPlatformRawCoP = _leftPlatform?.GetRawCoP() ?? Vector2.zero;
            float leftPlatformRawWeight = _leftPlatform?.GetRawWeight(PlatformWeightFlag.Total) ?? 0;
            Vector2 rightPlatformRawCoP = _rightPlatform?.GetRawCoP() ?? Vector2.zero;
            float rightPlatformRawWeight = _rightPlatform?.GetRawWeight(PlatformWeightFlag.Total) ?? 0;

            _rawCoP = _platformModelSettings.ComputeCoP(
                     leftPlatformRawCoP, leftPlatformRawWeight,
                     rightPlatformRawCoP, rightPlatformRawWeight
            );

            // The smoothed pass reads through GetLeftPlatformWeight and GetRightPlatformWeight.
            // These can close a plate that has turned inactive, and that plate's weight then drops
            // to 0.
            Vector2 leftPlatformCoP = _leftPlatform?.GetCoP(DateTime.Now) ?? Vector2.zero;
            float leftPlatformWeight = GetLeftPlatformWeight(PlatformWeightFlag.Total);
            Vector2 rightPlatformCoP = _rightPlatform?.GetCoP(DateTime.Now) ?? Vector2.zero;
            float rightPlatformWeight = GetRightPlatformWeight(PlatformWeightFlag.Total);

            _smoothedCoP = _platformModelSettings.ComputeCoP(
                leftPlatformCoP, leftPlatformWeight,
                rightPlatformCoP, rightPlatformWeight
            );

            if (_flexibleModeCoPAverage == null)
            {
                _flexibleModeCoPAverage = new TimeScaledAverage<Vector2>(500);
            }
            // Each new smoothed CoP goes into the average, which returns a linear smoothing over
            // the manager's flexibleModeSmoothnessDuration.
            _flexibleModeCoPAverage.AddValue(_smoothedCoP);
            _flexibleModeCoP = _flexibleModeCoPAverage.GetLinearSmoothAvg(PersistentSingleton<StaticVR_Manager>.Instance.flexibleModeSmoothnessDuration);

            // The old flexible mode is computed from the raw CoP, not the smoothed one.
            _oldFlexibleModeCoP = ComputeOldFlexibleModeCoP(_rawCoP);
        }

        /// <summary>
        /// Logs one error for each plate that is missing or not flowing. Returns true only when
        /// both plates exist and both report data flow; on false the running state moves to
        /// ConnectionLost.
        /// </summary>
        internal bool IsDataFlow()
        {
            if (_leftPlatform == null)
            {
                SolviraPackageDebug.LogError(
                    "Dataflow error",
                    "Left platform NULL",
                    new[] { "StaticVR" });
            }
            if (_leftPlatform != null && _leftPlatform.IsDataFlow() == false)
            {
                SolviraPackageDebug.LogError(
                    "Dataflow error",
                    "Left platform is inactive",
                    new[] { "StaticVR" });
            }
            if (_rightPlatform == null)
            {
                SolviraPackageDebug.LogError(
                    "Dataflow error",
                    "Right platform NULL",
                    new[] { "StaticVR" });
            }
            if (_rightPlatform != null && _rightPlatform.IsDataFlow() == false)
            {
                SolviraPackageDebug.LogError(
                    "Dataflow error",
                    "Right platform is inactive",
                    new[] { "StaticVR" });
            }
            return _leftPlatform?.IsDataFlow() == true && _rightPlatform?.IsDataFlow() == true;
        }

        /// <summary>
        /// Keeps the raw CoPs from the last second and returns a weighted mean that favours newer
        /// samples, giving the sample at index i a weight of i + 1. For example, with three samples
        /// a, b and c, oldest first, the result is (a + 2b + 3c) / 6.
        /// </summary>
        private Vector2 ComputeOldFlexibleModeCoP(Vector2 rawCoP)
        {
            _oldFlexibleModeCoPList.Add(new KeyValuePair<Vector2, DateTime>(rawCoP, DateTime.Now));

            // Remove old pair of raw coP and date
            for (int i = _oldFlexibleModeCoPList.Count - 1; i >= 0; i--)
            {
                // Removes entries older than one second; walking from the end keeps the remaining
                // indices valid as items are removed.
                if ((DateTime.Now - _oldFlexibleModeCoPList[i].Value).TotalSeconds > 1)
                {
                    _oldFlexibleModeCoPList.RemoveAt(i);
                }
            }

            // Smooth old coP with 1 second 
            Vector2 oldCoP = Vector2.zero;
            float average = 0;
            for (int i = _oldFlexibleModeCoPList.Count - 1; i >= 0; i--)
            {
                float factor = i + 1;
                oldCoP += factor * _oldFlexibleModeCoPList[i].Key;
                average += factor;
            }
            if (average == 0)
            {
                return Vector2.zero;
            }
            return oldCoP / average;
        }

        /// <summary>
        /// Puts the state machine into a null state, then releases both plates and any search
        /// ports, whatever the current state.
        /// </summary>
        public override void ForcedClosure()
        {
            if (_stateMachine != null)
            {
                _stateMachine.ForceState(null);
            }
            CloseLeftPlatform();
            CloseRightPlatform();
            KFORCEResearch.CloseAll();
        }

        /// <summary>
        /// Refuses to quit while the state machine is running and the manager is found. Otherwise
        /// it closes the search ports and allows the quit.
        /// </summary>
        public override bool QuitAllowed(bool silentMode = false)
        {
            if (_stateMachine != null && _stateMachine.IsRunning() && StaticVR_Manager.IsFound())
            {
                SolviraPackageDebug.Log(
                    "Blocked closure",
                    "Serial ports must be released",
                    StaticVR_Manager.Verbose,
                    new[] { "StaticVR" });
                return false;
            }
            // Close any port opened.
            KFORCEResearch.CloseAll();
            SolviraPackageDebug.Log(
                "Authorized closure",
                "Serial ports released",
                StaticVR_Manager.Verbose,
                new[] { "StaticVR" });
            return true;
        }

        /// <summary>
        /// Per-axis scale for the CoP getters; it is Vector2.one until Initialize loads the
        /// settings.
        /// </summary>
        internal Vector2 coefficient = Vector2.one;

        /// <summary>
        /// Timestamped raw CoPs used by ComputeOldFlexibleModeCoP, trimmed to the last second on
        /// each call.
        /// </summary>
        List<KeyValuePair<Vector2, DateTime>> _oldFlexibleModeCoPList = new List<KeyValuePair<Vector2, DateTime>>();

    }
}
