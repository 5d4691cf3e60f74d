using UnityEngine;
using Solvira.Device.Platform.Internal.MotionVR;
using Solvira.Utility;

namespace Solvira.Device.Platform.Internal
{
    /// <summary>
    /// Keeps the link to the motion platform: a state machine searches for it, runs it and, when
    /// the application wants to quit, brings it back to level before letting it go. Modifiers are
    /// sent through the static API.
    /// </summary>
    public class MotionVR_Manager : PersistentSingleton<MotionVR_Manager>
    {
        public Usage usage = Usage.Required;
        public bool allowManualControl = false;

        [SerializeField] private float _factorFront = 1f;
        [SerializeField] private float _factorRear = 1f;
        [SerializeField] private float _factorLeft = 1f;
        [SerializeField] private float _factorRight = 1f;
        [SerializeField] private float _factorTop = 1f;
        [SerializeField] private float _factorBottom = 1f;
        private bool _manualControlEnabled;
        private bool _flexibleModeEnabled;

        private bool _isShutdownInProgress;
        private StateMachine _stateMachine;
        private DynamicPlatformDevice _currentDevice;

        /// <summary>
        /// Per-direction amplitude factors, 1 = 100%. Without a manager they read 1 and are not
        /// kept.
        /// </summary>
        public static float FactorFront
        {
            get { return Instance ? Instance._factorFront : 1f; }
            set { if (Instance) Instance._factorFront = value; }
        }

        public static float FactorRear
        {
            get { return Instance ? Instance._factorRear : 1f; }
            set { if (Instance) Instance._factorRear = value; }
        }

        public static float FactorLeft
        {
            get { return Instance ? Instance._factorLeft : 1f; }
            set { if (Instance) Instance._factorLeft = value; }
        }

        public static float FactorRight
        {
            get { return Instance ? Instance._factorRight : 1f; }
            set { if (Instance) Instance._factorRight = value; }
        }

        public static float FactorTop
        {
            get { return Instance ? Instance._factorTop : 1f; }
            set { if (Instance) Instance._factorTop = value; }
        }

        public static float FactorBottom
        {
            get { return Instance ? Instance._factorBottom : 1f; }
            set { if (Instance) Instance._factorBottom = value; }
        }

        public static bool ManualControlEnabled
        {
            get { return Instance && Instance._manualControlEnabled; }
            set { if (Instance) Instance._manualControlEnabled = value; }
        }

        public static bool FlexibleModeEnabled
        {
            get { return Instance && Instance._flexibleModeEnabled; }
            set { if (Instance) Instance._flexibleModeEnabled = value; }
        }

        /// <summary>
        /// The platform found by the search, null until then.
        /// </summary>
        public static DynamicPlatformDevice CurrentDynamicPlatformDevice
        {
            get { return Instance ? Instance._currentDevice : null; }
            internal set { Instance._currentDevice = value; }
        }

        protected override void Awake()
        {
            base.Awake();
            if (DuplicatedSingleton)
            {
                return;
            }
            Application.wantsToQuit += WantsToQuit;
        }

        private void Start()
        {
            if (!DuplicatedSingleton && usage != Usage.Disabled)
            {
                _stateMachine = new StateMachine(new MotionVRState_Searching());
            }
        }

        private void Update()
        {
            _stateMachine?.Process();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Application.wantsToQuit -= WantsToQuit;
        }

        /// <summary>
        /// Holds the quit back until the state machine has brought the platform to level and
        /// stopped; its Quit state then asks again.
        /// </summary>
        private bool WantsToQuit()
        {
            _isShutdownInProgress = true;
            return _stateMachine == null || !_stateMachine.IsRunning();
        }

        public static MotionVR.State GetState()
        {
            return Instance && Instance._stateMachine != null ? (MotionVR.State)Instance._stateMachine.GetStateID() : default;
        }

        public static bool IsFound()
        {
            return CurrentDynamicPlatformDevice?.IsConnected == true;
        }

        public static bool IsReady()
        {
            return GetState() == MotionVR.State.Running;
        }

        public static bool IsShutdownInProgress()
        {
            return Instance && Instance._isShutdownInProgress;
        }

        /// <summary>
        /// Starts the search again, whatever the current state.
        /// </summary>
        public static void RestartResearch()
        {
            Instance._stateMachine = new StateMachine(new MotionVRState_Searching());
        }

        /// <summary>
        /// Scales pitch by the front or rear factor by its sign, roll by right or left, heave by
        /// top or bottom. For example, pitch -0.5 with FactorRear 0.4 gives -0.2.
        /// </summary>
        public static LogicalModifiers ApplyFactors(LogicalModifiers modifiers)
        {
            return new LogicalModifiers(
                modifiers.Pitch * (modifiers.Pitch >= 0 ? FactorFront : FactorRear),
                modifiers.Roll * (modifiers.Roll >= 0 ? FactorRight : FactorLeft),
                modifiers.Heave * (modifiers.Heave >= 0 ? FactorTop : FactorBottom));
        }

        /// <summary>
        /// Applies the factors, then sends.
        /// </summary>
        public static void SendModifiers(LogicalModifiers modifiers)
        {
            SendRawModifiers(ApplyFactors(modifiers));
        }

        /// <summary>
        /// Sends as given, when the platform is ready and no shutdown is under way.
        /// </summary>
        public static void SendRawModifiers(LogicalModifiers modifiers)
        {
            if (IsReady() && !IsShutdownInProgress())
            {
                CurrentDynamicPlatformDevice.Send(modifiers);
            }
        }

        /// <summary>
        /// The last modifiers the platform was sent, level when none.
        /// </summary>
        public static LogicalModifiers GetSentModifiers()
        {
            return CurrentDynamicPlatformDevice?.LastSent ?? new LogicalModifiers(0, 0, 0);
        }
    }
}
