/*
 * Reads force plates over serial ports and turns their byte stream into dated four-corner load
 * samples. KFORCEResearch probes one port, asks the device for its name and firmware version, and
 * reports a left plate, a right plate or an invalid port through callbacks. KFORCEPlate then takes
 * an open port and runs a background thread that sends the setup commands, starts the data flow
 * and parses one byte per pass into TickInformation frames. Each frame goes into a SimpleSmoothing
 * buffer, and the getters read that buffer from other threads under its lock. The getters subtract
 * the stored per-side baseline, ignore loads below the manager's minimal weight and return corner
 * weights or a centre of pressure in -1..1.
 */
using UnityEngine;
using System.IO.Ports;
using System.Collections.Generic;
using System;
using System.Linq;
using Newtonsoft.Json;
using Solvira.Tools;
using Solvira;
using Solvira.Device.Platform.Internal.StaticVR;
namespace Solvira.Device.Platform.Internal.StaticVR {
    /// <summary>
    /// Owns one plate's port and reader thread. The constructor starts the thread at once; Close
    /// and the end of the thread both release the port under lock(this).
    /// </summary>
    [Serializable]
    public class KFORCEPlate {
        #region Variables

        public enum Side { Left, Right }
        private SerialPort _serialPort;
        private Side _side;
        /// <summary>
        /// Set by StartDataFlow and cleared by StopDataFlow. The reader loop runs while it is true,
        /// so clearing it from another thread ends the thread after its current pass.
        /// </summary>
        private bool _dataFlow;
        /// <summary>
        /// Stays false until the first StartDataFlow, so IsDataFlow and IsActive count a plate that
        /// is still starting as live.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Checked each loop pass; once more than 30 seconds have passed, WakeUp resends the start
        /// command and resets it.
        /// </summary>
        private DateTime _lastWakeUpSent;

        #region Thread properties

        private System.Threading.Thread _thread;
        /// <summary>
        /// Tick counter of the previous frame, passed by ref into the TickInformation parser so
        /// each new frame can be dated from the tick difference.
        /// </summary>
        private int _previousTick;
        DateTime? _previousDateTime;
        /// <summary>
        /// Received bytes as two-character upper-case hex strings, e.g. byte 254 becomes "FE". They
        /// build up until a frame marker ends a frame.
        /// </summary>
        private List<string> _receivedHexStrings = new List<string>();

        #endregion
        #region Smoothing

        /// <summary>
        /// Base for sample buffers: each method does nothing and returns an all-zero sample, so a
        /// subclass supplies the real storage.
        /// </summary>
        public class Smoothing {
            public virtual void AddTickInformation(TickInformation tickInformation) { }
            public virtual TickInformation GetRawTickInformation() { return new TickInformation(); }
            public virtual TickInformation GetSmoothedTickInformation(DateTime date) { return new TickInformation(); }
        }

        [Serializable]
        public class SimpleSmoothing : Smoothing {
            /// <summary>
            /// Oldest sample first. The reader thread adds to it while getters read it, so every
            /// access locks the list itself.
            /// </summary>
            List<TickInformation> _tickInformations = new List<TickInformation>();

            public override void AddTickInformation(TickInformation tickInformation) {
                if (tickInformation == null)
                    return;

                lock (_tickInformations) {
                    _tickInformations.Add(tickInformation);

                    // Keeps at most about 20 seconds of history by age against DateTime.Now. A
                    // sample built with the four-value constructor has a default date and is
                    // dropped here the next time any sample is added.
                    while (_tickInformations.Count > 0 && _tickInformations[0].GetAge().TotalSeconds > 20) {
                        _tickInformations.RemoveAt(0);
                    }
                }
            }

            /// <summary>
            /// Newest sample, or a fresh zero sample when the buffer is empty.
            /// </summary>
            public override TickInformation GetRawTickInformation() {
                lock (_tickInformations) {
                    if (_tickInformations.Count == 0)
                        return new TickInformation();

                    return _tickInformations[_tickInformations.Count - 1] ?? new TickInformation();
                }
            }

            /// <summary>
            /// Returns the sample for a point 50 ms after the given date. It interpolates between
            /// the two stored samples around that point, and falls back to the newest raw sample
            /// when every stored sample is later than it or an exception occurs.
            /// </summary>
            public override TickInformation GetSmoothedTickInformation(DateTime date) {
                DateTime dateWithLatency = date.AddSeconds(0.05f);
                try {
                    lock (_tickInformations) {
                        if (_tickInformations.Count == 0)
                            return new TickInformation();

                        if (_tickInformations == null) {
                            Debug.LogError("Null array");
                        }
                        else if (_tickInformations[_tickInformations.Count - 1] == null) {
                            Debug.LogError("Null tick");
                        }
                        else {
                            var d = _tickInformations[_tickInformations.Count - 1].GetDate();
                        }
                        // If even the newest sample is older than the target, nothing later exists
                        // to blend with, so it is returned unchanged.
                        if (_tickInformations[_tickInformations.Count - 1].GetDate() < dateWithLatency)
                            return _tickInformations[_tickInformations.Count - 1];

                        // Walks back from the second newest sample to find the first one dated
                        // before the target. Example: samples at 0.00 s and 0.10 s with a request
                        // at 0.00 s give a target of 0.05 s, so DateLerp blends them half and
                        // half.
                        for (int i = _tickInformations.Count - 2; i >= 0; i--) {
                            if (_tickInformations[i].GetDate() < dateWithLatency) {
                                return TickInformation.DateLerp(
                                    tickInformation1: _tickInformations[i],
                                    tickInformation2: _tickInformations[i + 1],
                                    dateWithLatency: dateWithLatency
                                );
                            }
                        }
                    }
                } catch (Exception e) {
                    Debug.LogException(e);
                }

                // Reached on an exception or when no stored sample is older than the target.
                return GetRawTickInformation();
            }
        }

        #endregion

        /// <summary>
        /// Every getter reads from this buffer. Only the reader thread and the constructor add to
        /// it.
        /// </summary>
        private Smoothing smoothingClass = new SimpleSmoothing();

        #endregion
        #region Methods

        /// <summary>
        /// Plate constructor
        /// Set up a thread, a port, and send messages according to the KForcePlate documentation. This class doesn't maintain the message flow.
        /// </summary>
        /// <param name="serialPort">Valid serial port</param>
        /// <param name="side">Plate's side</param>
        public KFORCEPlate(SerialPort serialPort, Side side) {
            _isInitialized = false;
            _serialPort = serialPort; // Set serial port
            _side = side; // Plate side
            _dataFlow = false; // Didn't start the data flow yet
            _lastWakeUpSent = DateTime.Now; // First wake up date is now!
            smoothingClass.AddTickInformation(new TickInformation(GetBaseline()) { realTime = DateTime.Now }); // Baseline is pushed in the smoothing class, dated now so it is not dropped as too old
            // Set up thread
            _thread = new System.Threading.Thread(Thread);
            // And start it
            _thread.Start();
        }

        /// <summary>
        /// Main processing, setting up the port, starting the communication, reading and saving the informations
        /// </summary>
        private void Thread() {
            try {
                SolviraPackageDebug.Log("Thread opened", "Port : " + ((_serialPort != null) ? (_serialPort.IsOpen ? _serialPort.PortName : "closed") : "null"), StaticVR_Manager.Verbose, new string[] { "StaticVR - " + _side });

                // Setup commands are sent one at a time with a 100 ms pause between them: stop any
                // running flow, set the frequency, switch protocol, then start the flow.
                System.Threading.Thread.Sleep(100);
                ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.STOP_DATAFLOW);
                System.Threading.Thread.Sleep(100);
                ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.SET_HIGH_FREQUENCY);
                System.Threading.Thread.Sleep(100);
                ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.START_SOLVIRA_PROTOCOL);
                System.Threading.Thread.Sleep(100);
                // The extra frequency command with arguments 25 and 100 is sent only when the
                // settings name the V3 plates.
                if (Solvira.PatientManager.Settings.DeviceSettings.GetForcePlateDevice() == Solvira.PatientManager.Settings.ForcePlateDevice.KFORCE_PLATES_V3) {
                    ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.SET_FREQUENCIES, 25, 100);
                    System.Threading.Thread.Sleep(100);
                }

                StartDataFlow();

                // Drops anything buffered before the flow started, so frame detection begins from
                // an empty buffer.
                _receivedHexStrings.Clear();

                // Polls the port without sleeping; most passes read one byte or nothing and return
                // null.
                while (_dataFlow) {
                    TickInformation tickInformation = ReadDataFlow();

                    if (tickInformation != null) {
                        smoothingClass.AddTickInformation(tickInformation);
                    }
                    try {
                        if (_dataFlow) {
                            if ((DateTime.Now - _lastWakeUpSent).TotalSeconds > 30)
                                WakeUp();
                        }
                    }
                    catch (TimeoutException e) {
                        if (!StaticVR_Manager.IsShutdownInProgress()) {
                            SolviraPackageDebug.LogException("Unexpected " + e.GetType() + " catched on thread", e, "StaticVR - " + _side);
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException e) {
                if (!StaticVR_Manager.IsShutdownInProgress()) {
                    SolviraPackageDebug.LogException("Unexpected " + e.GetType() + " catched on thread", e, "StaticVR - " + _side);
                }
            }
            catch (System.IO.IOException e) {
                Debug.LogException(e);
                if (!StaticVR_Manager.IsShutdownInProgress()) {
                    SolviraPackageDebug.LogException("Unexpected " + e.GetType() + " catched on thread", e, "StaticVR - " + _side);
                }
            }
            // Thread catch, should never happen !
            catch (Exception e) {
                SolviraPackageDebug.LogException("Unexpected " + e.GetType() + " catched on thread", e, "StaticVR - " + _side);
            }


            // Closing port; Close may run at the same time on another thread, hence the lock
            lock (this) {
                if (_serialPort != null && _serialPort.IsOpen) {
                    StopDataFlow();
                    _serialPort.DiscardInBuffer();
                    _serialPort.DiscardOutBuffer();
                    // The stream is closed rather than the port: SerialPort.Close waits for every
                    // queued write, and on Unix a write queued once the device is gone never ends.
                    _serialPort.BaseStream.Close();
                    _serialPort = null;
                }
            }
            SolviraPackageDebug.Log("Thread closed", "", StaticVR_Manager.Verbose, new string[] { "StaticVR - " + _side });
            // With the thread reference cleared, IsActive reports false from here on.
            _thread = null;
        }



        #region Getters

        internal SerialPort GetSerialPort() { return _serialPort; }

        /// <summary>
        /// Centre of pressure from the newest sample with no interpolation; returns zero while the
        /// flow is stopped or the load after baseline removal is below the minimal weight.
        /// </summary>
        internal Vector2 GetRawCoP() {
            if (!_dataFlow)
                return Vector2.zero; // No data, return 0

            // Subtracting the baseline keeps the newest sample's date and tick, and removes the
            // unloaded plate's reading from each corner.
            TickInformation rawTickInformation = smoothingClass.GetRawTickInformation() - GetBaseline();

            if (Mathf.Abs(rawTickInformation.GetTotalWeight()) < PersistentSingleton<StaticVR_Manager>.Instance.minimalWeight) {
                return Vector2.zero; // Not enough weight applied to the plate, considered as null
            }

            float normRight = rawTickInformation.GetWeight(PlatformWeightFlag.Right) / rawTickInformation.GetTotalWeight();
            float normFront = rawTickInformation.GetWeight(PlatformWeightFlag.Front) / rawTickInformation.GetTotalWeight();
            // Maps the right and front shares of the load from 0..1 onto -1..1. Example: right 30
            // and front 10 of a total 40 give shares 0.75 and 0.25, so the result is (0.5, -0.5).
            return (new Vector2(normRight, normFront) * 2f) - Vector2.one; // Normalize the result
        }

        /// <summary>
        /// Same computation as GetRawCoP, but on the sample interpolated for the given date.
        /// </summary>
        internal Vector2 GetCoP(DateTime date) {
            if (!_dataFlow)
                return Vector2.zero; // No data, return 0

            TickInformation rawTickInformation = smoothingClass.GetSmoothedTickInformation(date) - GetBaseline();

            if (Mathf.Abs(rawTickInformation.GetTotalWeight()) < PersistentSingleton<StaticVR_Manager>.Instance.minimalWeight) {
                return Vector2.zero; // Not enough weight applied to the plate, considered as null
            }

            float normRight = rawTickInformation.GetWeight(PlatformWeightFlag.Right) / rawTickInformation.GetTotalWeight();
            float normFront = rawTickInformation.GetWeight(PlatformWeightFlag.Front) / rawTickInformation.GetTotalWeight();
            return (new Vector2(normRight, normFront) * 2f) - Vector2.one; // Normalize the result
        }

        /// <summary>
        /// Unlike the CoP getters, this does not check the data flow, so it still answers from the
        /// buffer after the flow stops.
        /// </summary>
        internal float GetWeight(DateTime date, PlatformWeightFlag flag) {
            TickInformation rawTickInformation = smoothingClass.GetSmoothedTickInformation(date) - GetBaseline();

            if (Mathf.Abs(rawTickInformation.GetTotalWeight()) < PersistentSingleton<StaticVR_Manager>.Instance.minimalWeight) {
                return 0f; // Not enough weight applied to the plate, considered as null
            }

            return rawTickInformation.GetWeight(flag);
        }

        internal TickInformation GetRawTickInformation() {
            return smoothingClass.GetRawTickInformation();
        }

        /// <summary>
        /// Sums the corners selected by the flag from the newest sample after baseline removal, or
        /// returns 0 below the minimal weight.
        /// </summary>
        internal float GetRawWeight(PlatformWeightFlag flag) {
            TickInformation rawTickInformation = smoothingClass.GetRawTickInformation() - GetBaseline();

            if (Mathf.Abs(rawTickInformation.GetTotalWeight()) < PersistentSingleton<StaticVR_Manager>.Instance.minimalWeight) {
                return 0f; // Not enough weight applied to the plate, considered as null
            }

            return rawTickInformation.GetWeight(flag);
        }

        /// <summary>
        /// True while the flow runs or before the first start, so a plate in setup is not taken as
        /// stopped.
        /// </summary>
        internal bool IsDataFlow() { return _dataFlow || !_isInitialized; }

        #endregion


        /// <summary>
        /// Sends the start command, then marks the flow as running and initialized, and restarts
        /// the wake-up timer.
        /// </summary>
        internal void StartDataFlow() {
            ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.START_DATAFLOW);
            _dataFlow = true;
            _lastWakeUpSent = DateTime.Now;
            _isInitialized = true;
            SolviraPackageDebug.Log("Data flow started", "", StaticVR_Manager.Verbose, new string[] { "StaticVR - " + _side });
        }

        /// <summary>
        /// Resends the same start command as StartDataFlow without changing any flag; the reader
        /// loop calls it every 30 seconds.
        /// </summary>
        internal void WakeUp() {
            ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.START_DATAFLOW);
            _lastWakeUpSent = DateTime.Now;
        }

        /// <summary>
        /// Any error while sending stop is swallowed so the flag is still cleared and the reader
        /// loop can end on a port that is already gone.
        /// </summary>
        internal void StopDataFlow() {
            try {
                ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.STOP_DATAFLOW);
            }
            catch (Exception) { }
            _dataFlow = false;
            SolviraPackageDebug.Log("Data flow stopped", "", StaticVR_Manager.Verbose, new string[] { "StaticVR - " + _side });
        }

        /// <summary>
        /// Read the data flow and returns weight
        /// </summary>
        /// <returns>Board weight</returns>
        private TickInformation ReadDataFlow() {
            // Only one byte is read per call, and the method returns null until a full frame is
            // done. A lost port gives -1 on Unix instead of an exception.
            if (_serialPort.BytesToRead < 0) throw new System.IO.IOException("Serial port lost");
            // Frames are split on the three-byte marker FF FF FE. When that marker arrives,
            // everything before it is taken out as one candidate frame, and the marker stays in
            // the buffer as the start of the next frame.
            if (_serialPort.BytesToRead > 0) {
                string hexValue = _serialPort.ReadByte().ToString("X2");

                _receivedHexStrings.Add(hexValue);

                // More than four entries are needed, so a marker that arrives with at most one
                // byte before it does not yet cut a frame.
                if (_receivedHexStrings.Count > 4
                    && _receivedHexStrings[_receivedHexStrings.Count - 3] == "FF"
                    && _receivedHexStrings[_receivedHexStrings.Count - 2] == "FF"
                    && _receivedHexStrings[_receivedHexStrings.Count - 1] == "FE") {
                    // Copy the potential message
                    List<string> datas = _receivedHexStrings.GetRange(0, _receivedHexStrings.Count - 3);
                    // Remove all readed data
                    _receivedHexStrings.RemoveRange(0, _receivedHexStrings.Count - 3);


                    try {
                        // A valid frame is its leading marker plus 14 bytes: 2 tick bytes at
                        // indexes 3-4, then four 3-byte corner values. Any other length, such as
                        // bytes received before the first marker, is dropped.
                        if (datas.Count == 17
                            && datas[0] == "FF"
                            && datas[1] == "FF"
                            && datas[2] == "FE") {

                            // The first frame is dated from now; each later frame is dated from
                            // the reference the parser left behind for the previous frame.
                            DateTime referenceDate = _previousDateTime.HasValue ? _previousDateTime.Value : DateTime.Now;

                            TickInformation information = new TickInformation(datas, ref _previousTick, ref referenceDate);

                            _previousDateTime = referenceDate;

                            return information;
                        }
                    }
                    catch (Exception e) {
                        SolviraPackageDebug.LogException("Exception catched on data extraction", e, "StaticVR - " + _side);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Can run on another thread while the reader thread is in its closing step; lock(this)
        /// makes only one of them send stop and close the stream, and the other then finds the port
        /// null.
        /// </summary>
        internal void Close() {
            lock (this) {
                if (_serialPort != null && _serialPort.IsOpen) {
                    if (_dataFlow) {
                        StopDataFlow();
                    }
                    _serialPort.DiscardInBuffer();
                    _serialPort.DiscardOutBuffer();
                    _serialPort.BaseStream.Close();
                }
                _serialPort = null;
            }
        }

        /// <summary>
        /// Check if running or initialization running
        /// </summary>
        internal bool IsActive() {
            // A plate counts as active only while its thread and port both exist and it is either
            // streaming or not yet initialized.
            return _thread != null
                && _serialPort != null
                && (_dataFlow || !_isInitialized);
        }

        /// <summary>
        /// Reads the saved baseline for this side from the device settings, or uses 300 on each
        /// corner when none is stored.
        /// </summary>
        private TickInformation GetBaseline() {
            switch (_side) {
                case Side.Left:
                    return Solvira.PatientManager.Settings.DeviceSettings.Singleton?.KFORCE?.leftBaseline ?? new TickInformation(300, 300, 300, 300);
                case Side.Right:
                default:
                    return Solvira.PatientManager.Settings.DeviceSettings.Singleton?.KFORCE?.rightBaseline ?? new TickInformation(300, 300, 300, 300);
            }
        }

        /// <summary>
        /// Saves the newest raw sample, not a smoothed one, as this side's baseline, so later
        /// readings measure load relative to the plate at that moment.
        /// </summary>
        public void Tare() {
            switch (_side) {
                case Side.Left:
                    Solvira.PatientManager.Settings.DeviceSettings.SetLeftBaseLine(smoothingClass.GetRawTickInformation());
                    break;
                case Side.Right:
                    Solvira.PatientManager.Settings.DeviceSettings.SetRightBaseLine(smoothingClass.GetRawTickInformation());
                    break;
            }
        }

        #endregion
    }
}
namespace Solvira.Device.Platform.Internal.StaticVR {

    /// <summary>
    /// Probes one serial port for a plate. Start opens the port and starts a thread, and the thread
    /// ends in exactly one callback or in Close. Live probes are kept in a static list so they can
    /// all be closed and ports already being probed can be checked.
    /// </summary>
    public class KFORCEResearch {
        private string _portName;
        private SerialPort _serialPort;
        private System.Threading.Thread _thread;
        /// <summary>
        /// Searching while the name is still coming in; the final value picks the callback.
        /// </summary>
        private MatchCode _matchResult;
        /// <summary>
        /// Name characters gathered one byte at a time and matched by NameMatch.
        /// </summary>
        private string _receivedName = "";
        private string _receivedVersion = "";

        private Action<KFORCEResearch, Exception> _invalidPortCallback;
        private Action<KFORCEResearch> _leftPlatformFoundCallback;
        private Action<KFORCEResearch> _rightPlatformFoundCallback;

        /// <summary>
        /// All probes not yet found or closed. Every access locks the list.
        /// </summary>
        private static List<KFORCEResearch> s_instances = new List<KFORCEResearch>();

        private enum MatchCode {
            Invalid = -1,
            Searching = 0,
            LeftPlatformFound = 1,
            RightPlatformFound = 2
        }

        /// <summary>
        /// Registers the probe at once, so OpenedOnPort reports its port even before Start.
        /// </summary>
        public KFORCEResearch(string portName, Action<KFORCEResearch, Exception> invalidPortCallback, Action<KFORCEResearch> leftPlatformFoundCallback, Action<KFORCEResearch> rightPlatformFoundCallback) {
            _portName = portName;
            _receivedName = "";
            _receivedVersion = "";
            _invalidPortCallback = invalidPortCallback;
            _leftPlatformFoundCallback = leftPlatformFoundCallback;
            _rightPlatformFoundCallback = rightPlatformFoundCallback;
            lock (s_instances) {
                s_instances.Add(this);
            }
        }

        /// <summary>
        /// Opens the port at 9600 baud, 8 data bits, no parity, one stop bit, with 2-second read
        /// and write timeouts and DTR on.
        /// </summary>
        public void Start() {
            _serialPort = new System.IO.Ports.SerialPort(_portName);

            _serialPort.BaudRate = 9600;
            _serialPort.Parity = Parity.None;
            _serialPort.DataBits = 8;
            _serialPort.StopBits = StopBits.One;
            _serialPort.ReadTimeout = 2000;
            _serialPort.WriteTimeout = 2000;
            _serialPort.DtrEnable = true;
            // If the port cannot be opened, the invalid-port callback gets the exception and no
            // thread starts; the probe stays registered until closed.
            try {
                _serialPort.Open();
            }
            catch (Exception invalidPortException) {
                _invalidPortCallback.Invoke(this, invalidPortException);
                return;
            }

            _thread = new System.Threading.Thread(Thread);
            _thread.Start();
        }

        public void Thread() {
            System.Diagnostics.Stopwatch ClockToDetectTimeout = new System.Diagnostics.Stopwatch();
            try {
                // Stops any flow that is already running and empties both buffers, so the name
                // reply is not mixed with streamed data.
                ClearBuffer();
                ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.GET_NAME);

                _receivedName = "";
                ClockToDetectTimeout.Start();
                // Each pass reads at most one character and re-checks the match. The loop exits on
                // a closed port, a cleared thread reference, or after 5 seconds.
                while ((_matchResult = NameMatch()) == MatchCode.Searching) {
                    if (_serialPort == null || !_serialPort.IsOpen) throw new Exception("Closed serial port");
                    if (_serialPort.BytesToRead > 0) {
                        _receivedName += ((char)_serialPort.ReadByte()).ToString();
                    }
                    if (_thread == null || !_thread.IsAlive) throw new Exception("Thread closed");
                    if (ClockToDetectTimeout.Elapsed.TotalSeconds > 5) throw new TimeoutException();
                }
                ClockToDetectTimeout.Stop();


                if (_matchResult == MatchCode.LeftPlatformFound || _matchResult == MatchCode.RightPlatformFound) {
                    ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.GET_FIRMWAREVERSION);

                    _receivedVersion = "";
                    ClockToDetectTimeout.Restart();
                    // The version reply is read as exactly 16 characters under the same 5-second
                    // limit.
                    while (_receivedVersion.Length < 16) {
                        if (_serialPort == null || !_serialPort.IsOpen) throw new Exception("Closed serial port");
                        if (_serialPort.BytesToRead > 0) {
                            _receivedVersion += ((char)_serialPort.ReadByte()).ToString();
                        }
                        if (_thread == null || !_thread.IsAlive) throw new Exception("Thread closed");
                        if (ClockToDetectTimeout.Elapsed.TotalSeconds > 5) throw new TimeoutException();
                    }
                    // Characters 11 to 15 hold the version; if the part before the first dot is
                    // "3", the V3 size and spacing are written to the current device's model
                    // settings. Example: "3.0.1" gives "3".
                    ClockToDetectTimeout.Stop();

                    // Handle platform model version
                    if (_receivedVersion.Substring(11, 5).Split('.').ToList()[0] == "3") {
                        ForcePlateDevice_KFORCEPlates.Current._platformModelSettings.platformSize = Solvira.Tools.Projects.GetProject()?.PackageData?.staticVR_staticVR_3_Settings?.platformSize ?? new Vector2(138, 293);
                        ForcePlateDevice_KFORCEPlates.Current._platformModelSettings.platformSpace = Solvira.Tools.Projects.GetProject()?.PackageData?.staticVR_staticVR_3_Settings?.platformSpace ?? new Vector2(271.6f, 0);
                    } else {
                        ForcePlateDevice_KFORCEPlates.Current._platformModelSettings.platformSize = Solvira.Tools.Projects.GetProject()?.PackageData?.staticVR_staticVRSettings?.platformSize ?? new Vector2(215, 360);
                        ForcePlateDevice_KFORCEPlates.Current._platformModelSettings.platformSpace = Solvira.Tools.Projects.GetProject()?.PackageData?.staticVR_staticVRSettings?.platformSpace ?? new Vector2(277, 0);
                    }
                }
                // A found plate leaves the registry but keeps its port open for the callback's
                // owner; an invalid name closes the probe.
                switch (_matchResult) {
                    case MatchCode.LeftPlatformFound:
                        _leftPlatformFoundCallback(this);
                        Pop();
                        return;
                    case MatchCode.RightPlatformFound:
                        _rightPlatformFoundCallback(this);
                        Pop();
                        return;
                    default:
                        _invalidPortCallback(this, new Exception("Target names doesn't match with received : " + _receivedName));
                        Close();
                        return;
                }
            }
            catch (TimeoutException e) {
                SolviraPackageDebug.LogException("Thread Timeout on port " + _portName, e, StaticVR_Manager.Verbose, "StaticVR-Research");
            }
            catch (System.Threading.ThreadAbortException e) {
                SolviraPackageDebug.LogException("Thread aborted on port " + _portName, e, StaticVR_Manager.Verbose, "StaticVR-Research");
            }
            catch (Exception e) {
                SolviraPackageDebug.LogException("Unexpected exception on port " + _portName, e, StaticVR_Manager.Verbose, "StaticVR-Research");
            }
            // Reached only after an exception; these paths close the probe without calling the
            // invalid-port callback.
            ClockToDetectTimeout.Stop();
            Close();
        }

        /// <summary>
        /// Decides from the partial name so far. Example: "KFORCE" is part of both target names and
        /// keeps searching, "KFORCEPlateR" finds the right plate, and "KFX" is invalid. An empty
        /// string is part of both targets, so silence keeps it searching until the timeout.
        /// </summary>
        private MatchCode NameMatch() {
            if (_receivedName.Length > 50) return MatchCode.Invalid;

            if (_receivedName.Contains("KFORCEPlateL")) return MatchCode.LeftPlatformFound;
            else if (_receivedName.Contains("KFORCEPlateR")) return MatchCode.RightPlatformFound;
            else if ("KFORCEPlateL".Contains(_receivedName) || "KFORCEPlateR".Contains(_receivedName)) return MatchCode.Searching;


            // More than 50 characters, or text that fits neither target name, ends the search as
            // invalid.
            return MatchCode.Invalid;
        }

        /// <summary>
        /// The 100 ms pause lets the device react to the stop command before ReadExisting drains
        /// whatever it was still sending.
        /// </summary>
        private void ClearBuffer() {
            _serialPort.DiscardInBuffer();
            _serialPort.DiscardOutBuffer();
            ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.STOP_DATAFLOW);
            System.Threading.Thread.Sleep(100);
            _serialPort.ReadExisting();
        }

        public string GetPortName() { return _portName; }
        public SerialPort GetSerialPort() { return _serialPort; }

        /// <summary>
        /// Removes the probe from the registry without touching its port, which now belongs to
        /// whoever handled the found callback.
        /// </summary>
        private void Pop() {
            lock (s_instances) {
                if (s_instances.Contains(this))
                    s_instances.Remove(this);
            }
        }

        /// <summary>
        /// Each step has its own try so that a failure closing the port does not stop the probe
        /// from leaving the registry.
        /// </summary>
        public void Close() {
            try {
                if (_thread != null) {
                    // The search loop ends on its next pass once it sees no thread (or a closed
                    // port).
                    _thread = null;
                }
            }
            catch (Exception e) {
                SolviraPackageDebug.LogError("Error on thread closure", "Can't abort thread : " + e.Message, "StaticVR");
            }
            try {
                if (_serialPort != null) {
                    if (_serialPort.IsOpen) {
                        _serialPort.DiscardInBuffer();
                        _serialPort.DiscardOutBuffer();
                        _serialPort.Close();
                    }
                    _serialPort = null;
                }
            }
            catch (Exception e) {
                SolviraPackageDebug.LogError("Error on thread closure", "Can't close serial port : " + e.Message, "StaticVR");
            }
            lock (s_instances) {
                if (s_instances.Contains(this))
                    s_instances.Remove(this);
            }
        }

        /// <summary>
        /// Goes backwards because each Close removes its own entry; the lock is re-entrant on this
        /// thread, so the lock inside Close does not block.
        /// </summary>
        public static void CloseAll() {
            lock (s_instances) {
                for (int i = s_instances.Count - 1; i >= 0; i--) {
                    // The count check guards against the list having shrunk by more than one
                    // during a Close.
                    if (s_instances.Count > i && s_instances[i] != null) {
                        s_instances[i].Close();
                    }
                }
            }
        }

        /// <summary>
        /// True while any registered probe uses this port name.
        /// </summary>
        public static bool OpenedOnPort(string portName) {
            lock (s_instances) {
                for (int i = s_instances.Count - 1; i >= 0; i--) {
                    if (s_instances.Count > i && s_instances[i] != null && s_instances[i]._portName == portName) {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
namespace Solvira.Device.Platform.Internal.StaticVR {
    /// <summary>
    /// One sample of four corner loads. Only the corner values are serialized, so stored baselines
    /// keep no date or tick.
    /// </summary>
    [Serializable]
    public class TickInformation {
        /// <summary>
        /// Ignored by both Unity serialization and Json.NET.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        public int ticks;
        [NonSerialized]
        [JsonIgnore]
        public DateTime realTime;
        public float frontLeft;
        public float frontRight;

        public float rearLeft;
        public float rearRight;

        /// <summary>
        /// Zero load dated now.
        /// </summary>
        public TickInformation() {
            realTime = DateTime.Now;
            ticks = 0;
            frontLeft = 0f;
            frontRight = 0f;
            rearLeft = 0f;
            rearRight = 0f;
        }

        /// <summary>
        /// Leaves the date at the DateTime default and the tick at 0, so GetAge reports such a
        /// sample as very old.
        /// </summary>
        public TickInformation(float frontLeft, float frontRight, float rearLeft, float rearRight) {
            this.realTime = new DateTime();
            this.ticks = 0;
            this.frontLeft = frontLeft;
            this.frontRight = frontRight;
            this.rearLeft = rearLeft;
            this.rearRight = rearRight;
        }

        public TickInformation(DateTime realTime, int ticks, float frontLeft, float frontRight, float rearLeft, float rearRight) {
            this.realTime = realTime;
            this.ticks = ticks;
            this.frontLeft = frontLeft;
            this.frontRight = frontRight;
            this.rearLeft = rearLeft;
            this.rearRight = rearRight;
        }

        /// <summary>
        /// Copies every field, the date and tick included.
        /// </summary>
        public TickInformation(TickInformation other) {
            this.realTime = other.realTime;
            this.ticks = other.ticks;
            this.frontLeft = other.frontLeft;
            this.frontRight = other.frontRight;
            this.rearLeft = other.rearLeft;
            this.rearRight = other.rearRight;
        }

        /// <summary>
        /// Parses a 17-entry frame without a reference date and dates it now.
        /// </summary>
        public TickInformation(List<string> hexList) {
            ticks = GetValueFromInformation(hexList, 3, 2);
            realTime = DateTime.Now;
            frontLeft = (float)GetValueFromInformation(hexList, 14, 3) / 10000;
            frontRight = (float)GetValueFromInformation(hexList, 11, 3) / 10000;
            rearLeft = (float)GetValueFromInformation(hexList, 5, 3) / 10000;
            rearRight = (float)GetValueFromInformation(hexList, 8, 3) / 10000;
        }
        /// <summary>
        /// Parses a frame and dates it from the tick difference to the previous frame; it also
        /// updates both refs for the next call.
        /// </summary>
        public TickInformation(List<string> hexList, ref int previousTick, ref DateTime previousDate) {
            if (previousTick == -1) {
                previousTick = ticks;
                previousDate = DateTime.Now;
            }

            ticks = GetValueFromInformation(hexList, 3, 2);
            // The modulo keeps the difference in 0..18760 when the counter goes from high to low.
            // Example: previous tick 18750 and new tick 10 give (18761 + 10 - 18750) % 18761 = 21,
            // so 21 × 0.010660413 ≈ 0.224 ms is added.
            realTime = previousDate.AddMilliseconds((18761 + ticks - previousTick) % (18761) * TickToMillisecond);
            frontLeft = (float)GetValueFromInformation(hexList, 14, 3) / 10000;
            frontRight = (float)GetValueFromInformation(hexList, 11, 3) / 10000;
            rearLeft = (float)GetValueFromInformation(hexList, 5, 3) / 10000;
            rearRight = (float)GetValueFromInformation(hexList, 8, 3) / 10000;


            // The next frame is dated from this frame's arrival time plus its own tick difference.
            previousTick = ticks;
            previousDate = DateTime.Now;
        }

        /// <summary>
        /// Joins the hex strings and reads them as one number. Example: "00", "27", "10" become
        /// "002710", which is 10000, so a corner gets 1.0 after the division by 10000.
        /// </summary>
        private int GetValueFromInformation(List<string> information, int startIndex, int count) {
            return int.Parse(string.Join("", information.GetRange(startIndex, count)), System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Age against the current wall clock; SimpleSmoothing uses it to prune samples older than
        /// 20 seconds.
        /// </summary>
        public TimeSpan GetAge() {
            return DateTime.Now - realTime;
        }

        internal DateTime GetDate() {
            return realTime;
        }

        /// <summary>
        /// Adds each corner whose bit is set in the flag, so a flag holding several corner bits
        /// gives their sum.
        /// </summary>
        public float GetWeight(PlatformWeightFlag flag) {
            float weight = 0f;
            if (CheckFlag(flag, PlatformWeightFlag.FrontLeft))
                weight += frontLeft;
            if (CheckFlag(flag, PlatformWeightFlag.FrontRight))
                weight += frontRight;
            if (CheckFlag(flag, PlatformWeightFlag.RearLeft))
                weight += rearLeft;
            if (CheckFlag(flag, PlatformWeightFlag.RearRight))
                weight += rearRight;
            return weight;
        }

        private bool CheckFlag(PlatformWeightFlag flag, PlatformWeightFlag needed) {
            return (flag & needed) != 0;
        }

        /// <summary>
        /// Sums the corners and keeps the first operand's date and tick. A null operand returns the
        /// other one, and two nulls give zero.
        /// </summary>
        public static TickInformation operator +(TickInformation t, TickInformation u) {
            if (t == null && u == null)
                return new TickInformation();
            if (t == null)
                return u;
            if (u == null)
                return t;
            return new TickInformation(t.realTime, t.ticks,
                                       t.frontLeft + u.frontLeft,
                                       t.frontRight + u.frontRight,
                                       t.rearLeft + u.rearLeft,
                                       t.rearRight + u.rearRight);
        }

        /// <summary>
        /// Implemented as adding the negated right operand, so the result keeps the left operand's
        /// date and tick.
        /// </summary>
        public static TickInformation operator -(TickInformation t, TickInformation u) {
            return t + (u * -1f);
        }

        /// <summary>
        /// Scales all four corners; a null sample gives zero load dated now.
        /// </summary>
        public static TickInformation operator *(TickInformation t, float n) {
            if (t == null)
                return new TickInformation();
            return new TickInformation(t.realTime, t.ticks,
                                       t.frontLeft * n,
                                       t.frontRight * n,
                                       t.rearLeft * n,
                                       t.rearRight * n);
        }

        /// <summary>
        /// Example: dividing by 4 multiplies by 0.25.
        /// </summary>
        public static TickInformation operator /(TickInformation t, float n) {
            return t * (1 / n);
        }

        public static TickInformation operator *(float n, TickInformation t) {
            return new TickInformation(t.realTime, t.ticks,
                                       t.frontLeft * n,
                                       t.frontRight * n,
                                       t.rearLeft * n,
                                       t.rearRight * n);
        }

        /// <summary>
        /// Plain sum of the four corners; after baseline removal it can be negative.
        /// </summary>
        public float GetTotalWeight() {
            return frontLeft + frontRight + rearLeft + rearRight;
        }

        public override string ToString() {
            return "TickInformation{" + ticks + "; " + frontLeft + "; " + frontRight + "; " + rearLeft + "; " + rearRight + "}";
        }

        public static float TickToMillisecond => 0.010660413f;

        /// <summary>
        /// Blends each corner on its own. The result comes from the four-value constructor, so it
        /// has no date or tick.
        /// </summary>
        internal static TickInformation Lerp(TickInformation tickInformation1, TickInformation tickInformation2, float delta) {
            return new TickInformation(
                frontLeft: Mathf.Lerp(tickInformation1.frontLeft, tickInformation2.frontLeft, delta),
                frontRight: Mathf.Lerp(tickInformation1.frontRight, tickInformation2.frontRight, delta),
                rearRight: Mathf.Lerp(tickInformation1.rearRight, tickInformation2.rearRight, delta),
                rearLeft: Mathf.Lerp(tickInformation1.rearLeft, tickInformation2.rearLeft, delta)
            );
        }

        /// <summary>
        /// The blend factor is the target's position between the two sample dates, measured in
        /// DateTime ticks.
        /// </summary>
        internal static TickInformation DateLerp(TickInformation tickInformation1, TickInformation tickInformation2, DateTime dateWithLatency) {
            DateTime date1 = tickInformation1.GetDate();
            DateTime date2 = tickInformation2.GetDate();
            // Mathf.InverseLerp clamps to 0..1. Example: dates 0 ms and 10 ms with a target of 4
            // ms give 0.4.
            float delta = Mathf.InverseLerp(0f, (date2 - date1).Ticks, (dateWithLatency - date1).Ticks);
            return Lerp(tickInformation1, tickInformation2, delta);
        }
    }
}
