/*
 * Times how long the session plays and ends the application when a positive SESSION_DURATION
 * parameter is reached, or when Communication raises stop or quit. Awake connects Communication's
 * play, pause, stop and quit events to the static controls. LateUpdate polls Communication,
 * advances the timer while playing and checks the limit every frame. Static accessors read the
 * single Instance and fall back to defaults when there is none.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Solvira.PatientManager
{
    public class QuitManager : PersistentSingleton<QuitManager>
    {
        public bool playOnAwake = true;

        public UnityEvent OnBeforeQuit = new UnityEvent();

        private float _elapsedTime = 0;

        private bool _isPlaying;

        //Debug
        [Header("Debug")]
        [SerializeField] bool debug_limitedSessionDuration;
        [SerializeField] int debug_sessionDuration;

        public static float ElapsedTime
        {
            get
            {
                return Instance?._elapsedTime ?? 0;
            }
        }

        /// <summary>
        /// With no instance this reports playing.
        /// </summary>
        public static bool IsPlaying => Instance?._isPlaying ?? true;

        public static int SessionDuration
        {
            get
            {
                // Any failure while reading the parameter, such as a key not declared as int,
                // falls through to -1.
                try
                {
                    if (LimitedSessionDuration)
                        return GPv3.GetParameter<int>("SESSION_DURATION");
                }
                catch (System.Exception e)
                {

                }
                return -1;
            }
        }

        /// <summary>
        /// Clamped at zero: with a duration of 300 and 310 seconds elapsed it returns 0, and an
        /// unlimited duration of -1 also gives 0.
        /// </summary>
        public static float RemainingTime => Mathf.Max(SessionDuration - Instance._elapsedTime, 0);

        /// <summary>
        /// Unity's bool conversion also treats a destroyed instance as false.
        /// </summary>
        public static bool LimitedSessionDuration => (bool)Instance && Communication.CommunicationEtablished && GPv3.ExistsAsParameter("SESSION_DURATION") && GPv3.GetParameter<int>("SESSION_DURATION") > 0;

        protected override void Awake()
        {
            base.Awake();

            _isPlaying = playOnAwake;

            // Console input is listened to only on a non-duplicate instance, while the event
            // listeners below are added in either case.
            if (!DuplicatedSingleton)
                Communication.Listen(System.Console.In);
            Communication.OnPlay.AddListener(Play);
            Communication.OnPause.AddListener(Pause);
            Communication.OnStop.AddListener(Quit);
            Communication.OnQuit.AddListener(Quit);
        }

        private void LateUpdate()
        {
            Communication.Update();

            if (_isPlaying)
            {
                _elapsedTime += Time.deltaTime;
            }

            if (_isPlaying && LimitedSessionDuration && _elapsedTime >= SessionDuration)
            {
                // Quit stops the timer, so a quit that does not end the application at once is not
                // asked again on the following frames, only once the session plays again.
                Quit();
            }


            // Mirrors the live values into serialized fields so they show in the Inspector.
            debug_limitedSessionDuration = LimitedSessionDuration;
            debug_sessionDuration = SessionDuration;
        }

        /// <summary>
        /// Starts or resume the timer
        /// </summary>
        public static void Play()
        {
            Debug.Log("[QuitManager] Play");

            if(Instance)
                Instance._isPlaying = true;
        }

        /// <summary>
        /// Stops the timer
        /// </summary>
        public static void Pause()
        {
            Debug.Log("[QuitManager] Pause");

            if(Instance)
                Instance._isPlaying = false;
        }

        /// <summary>
        /// Stops the timer, and quit the application
        /// </summary>
        public static void Quit()
        {
            Debug.Log("[QuitManager] Quit");

            if(Instance)
            {
                Instance._isPlaying = false;
                // Listeners run before Application.Quit, which has no effect in the editor.
                Instance.OnBeforeQuit.Invoke();
            }

            Application.Quit();
        }
    }
}
