using Solvira.Device.Platform.Internal.StaticVR;
using Solvira.PatientManager;
using Solvira.PatientManager.Settings;
using UnityEngine;

namespace Solvira.Device.Platform.Internal
{
    /// <summary>
    /// Owns the force plate device that the device settings name: creates it on Awake, starts it,
    /// updates it each frame unless usage is Disabled, and serves its CoP and weight. On quit it
    /// lets the device's states close the plates before the application may end.
    /// </summary>
    public class StaticVR_Manager : PersistentSingleton<StaticVR_Manager>
    {
        /// <summary>
        /// Device states; the values are the state machine's state IDs. NotFound is the ID of the
        /// search that timed out (Stop(1)), Closed the one of the end of closure (Quit(7)).
        /// </summary>
        public enum State
        {
            Disabled = 0,
            NotFound = 1,
            Research = 2,
            Running = 3,
            ConnectionLost = 4,
            Closure = 5,
            Closed = 7
        }

        public Usage usage = Usage.Required;
        /// <summary> CoP factor, 0.1 to 3 (10% to 300%) </summary>
        public float sensitivity = 1f;
        /// <summary> Below this absolute total, in kg, a plate counts as empty </summary>
        public float minimalWeight = 5f;
        /// <summary> Seconds averaged by the flexible mode CoP </summary>
        public float flexibleModeSmoothnessDuration = 0.5f;
        public bool verbose = false;

        private bool _shutdownInProgress;

        public static ForcePlateDevice_Base CurrentForcePlateDevice { get; private set; }

        public static bool Verbose
        {
            get => Instance != null && Instance.verbose;
        }

        protected override void Awake()
        {
            base.Awake();
            if (DuplicatedSingleton)
            {
                return;
            }
            if (DeviceSettings.Singleton == null)
            {
                FileLoader.ImportDeviceSettings(true);
            }
            switch (DeviceSettings.GetForcePlateDevice())
            {
                case ForcePlateDevice.KFORCE_PLATES_V3:
                    CurrentForcePlateDevice = new ForcePlateDevice_KFORCEPlates_3();
                    break;
                case ForcePlateDevice.MOTIONVR_PLATES:
                    CurrentForcePlateDevice = new ForcePlateDevice_MotionVRPlates();
                    break;
                case ForcePlateDevice.SOLVIRA_PLATES:
                default:
                    CurrentForcePlateDevice = new ForcePlateDevice_KFORCEPlates();
                    break;
            }
            Application.wantsToQuit += WantsToQuit;
        }

        void Start()
        {
            CurrentForcePlateDevice.Start();
            CurrentForcePlateDevice.Initialize();
            CurrentForcePlateDevice.Activate();
        }

        void Update()
        {
            if (usage != Usage.Disabled)
            {
                CurrentForcePlateDevice.Update();
            }
        }

        /// <summary>
        /// Ends the device at once (state machine, plates and searches), so no port stays open
        /// after the manager.
        /// </summary>
        protected override void OnDestroy()
        {
            if (Instance == this)
            {
                Application.wantsToQuit -= WantsToQuit;
                CurrentForcePlateDevice?.ForcedClosure();
                CurrentForcePlateDevice = null;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// The first request sets the shutdown flag, which sends the states to Closure; the device
        /// blocks the quit until Closure has released the ports and quits again.
        /// </summary>
        private bool WantsToQuit()
        {
            _shutdownInProgress = true;
            return CurrentForcePlateDevice?.QuitAllowed() ?? true;
        }

        public static bool IsShutdownInProgress()
        {
            return Instance != null && Instance._shutdownInProgress;
        }

        /// <summary> Found: the plates are running, or being closed </summary>
        public static bool IsFound()
        {
            State state = GetState();
            return state == State.Running || state == State.Closure;
        }

        public static bool IsReady()
        {
            return GetState() == State.Running;
        }

        private static State GetState()
        {
            return CurrentForcePlateDevice?.GetState() ?? State.Disabled;
        }

        /// <summary> CoP in [-1,1] scaled by the sensitivity </summary>
        public static Vector2 GetCoP()
        {
            return CurrentForcePlateDevice != null ? CurrentForcePlateDevice.GetCoP() * Instance.sensitivity : Vector2.zero;
        }

        /// <summary> Time-averaged CoP scaled by the sensitivity </summary>
        public static Vector2 GetFlexibleModeCoP()
        {
            return CurrentForcePlateDevice != null ? CurrentForcePlateDevice.GetFlexibleModeCoP() * Instance.sensitivity : Vector2.zero;
        }

        /// <summary> CoP in millimetres from the support's centre </summary>
        public static Vector2 GetRealCoP()
        {
            return CurrentForcePlateDevice?.GetRealCoP() ?? Vector2.zero;
        }

        /// <summary> Weight on both plates less their baselines, in kg; zero unless running </summary>
        public static float GetWeight()
        {
            return CurrentForcePlateDevice?.GetWeight() ?? 0f;
        }

        /// <summary> A negative weight: the load reads below the baselines </summary>
        public static bool InconsistantWeight()
        {
            return GetWeight() < 0f;
        }

        /// <summary> Clamps each axis into [-1,1] </summary>
        public static Vector2 ClampCoP(Vector2 coP)
        {
            return new Vector2(Mathf.Clamp(coP.x, -1f, 1f), Mathf.Clamp(coP.y, -1f, 1f));
        }

        public static float GetFlexibleModeSmoothness()
        {
            return Instance.flexibleModeSmoothnessDuration;
        }

        public static void SetFlexibleModeSmoothness(float duration)
        {
            Instance.flexibleModeSmoothnessDuration = duration;
        }

        /// <summary> Makes each present plate's current reading its new baseline </summary>
        public static void Tare()
        {
            CurrentForcePlateDevice?.Tare();
        }
    }
}
