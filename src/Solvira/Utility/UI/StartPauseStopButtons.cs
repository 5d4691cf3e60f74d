/*
 * Drives a start/pause button pair, with an optional stop button, as a small state machine. Clicks
 * switch among the three exclusive states started, paused and stopped and raise the matching
 * UnityEvent, and Update shows or hides the buttons from that state. Because it runs in edit mode
 * too, labels, layout and listeners are applied again every editor frame.
 */
using Solvira.PatientManager;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Solvira.Utility.UI
{
    using Settings = Solvira.PatientManager.Settings;
    [ExecuteAlways]
    public class StartPauseStopButtons : MonoBehaviour
    {
        public bool displayStopButton = false;

        public bool isStarted { get; private set; }

        /// <summary>
        /// The component starts in the stopped state, so only the start button shows at first.
        /// </summary>
        public bool isStopped { get; private set; } = true;

        public bool isPaused { get; private set; }

        public Button start;
        public Button pause;
        public Button stop;

        public UnityEvent OnStart = new UnityEvent();
        public UnityEvent OnPause = new UnityEvent();
        public UnityEvent OnStop = new UnityEvent();

        private void Start()
        {
            ApplyLocalization(true);
            ApplyTransforms();

            ApplyListeners();
        }

        private void Update()
        {
            // Warnings are left off here so a missing translation key does not log every editor
            // frame.
            if (!Application.isPlaying)
            {
                ApplyLocalization();
                ApplyTransforms();

                ApplyListeners();
            }

            // Start and pause share one slot. The stop button, when assigned, shows only while
            // running, and only if enabled.
            start.gameObject.SetActive(!isStarted);
            pause.gameObject.SetActive(isStarted);
            if (stop) stop.gameObject.SetActive(displayStopButton && isStarted);
        }

        private void ApplyTransforms()
        {
            // With the stop button enabled, pause is narrowed by 72 units and shifted left by half
            // that, which keeps a centered-pivot button's left edge in place and frees 72 units on
            // the right for stop.
            if (pause) pause.GetComponent<RectTransform>().sizeDelta = new Vector2(displayStopButton ? -72 : 0, 0);
            if (pause) pause.GetComponent<RectTransform>().anchoredPosition = new Vector2(displayStopButton ? -36 : 0, 0);
        }

        private void ApplyLocalization(bool verbose = false)
        {
            string localizedStart = GPv3.GetTranslation("start_button_label");
            // A translation lookup that returns its own key means no text was found, so a built-in
            // label for the current language is used.
            if (localizedStart == "start_button_label")
            {
                if (verbose) Debug.LogWarning("Please add the key start_button_label to the translation list");

                localizedStart = Settings.CommonSettings.GetLanguage() == Settings.Language.FR
                    ? "COMMENCER"
                    : "START";
            }

            string localizedPause = GPv3.GetTranslation("pause_button_label");
            if (localizedPause == "pause_button_label")
            {
                if (verbose) Debug.LogWarning("Please add the key pause_button_label to the translation list");

                localizedPause = Settings.CommonSettings.GetLanguage() == Settings.Language.FR
                    ? "PAUSE"
                    : "PAUSE";
            }

            if (start) start.GetComponentInChildren<Text>().text = localizedStart;
            if (pause) pause.GetComponentInChildren<Text>().text = localizedPause;
        }

        /// <summary>
        /// Removing each action before adding it keeps exactly one registration when this runs
        /// every editor frame.
        /// </summary>
        private void ApplyListeners()
        {
            if (start)
            {
                start.onClick.RemoveListener(StartAction);
                start.onClick.AddListener(StartAction);
            }

            if (pause)
            {
                pause.onClick.RemoveListener(PauseAction);
                pause.onClick.AddListener(PauseAction);
            }

            if (stop)
            {
                stop.onClick.RemoveListener(StopAction);
                stop.onClick.AddListener(StopAction);
            }
        }

        private void StartAction()
        {
            isStarted = true;
            isPaused = false;
            isStopped = false;
            OnStart.Invoke();
        }

        private void PauseAction()
        {
            // Pausing clears isStarted, so the start button shows again and resumes through
            // StartAction.
            isStarted = false;
            isPaused = true;
            isStopped = false;
            OnPause.Invoke();
        }
        private void StopAction()
        {
            isStarted = false;
            isPaused = false;
            isStopped = true;
            OnStop.Invoke();
        }
    }
}
