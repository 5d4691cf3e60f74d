using System;
using UnityEngine;

namespace Solvira.Device.Platform.Internal.Analysis
{
    /// <summary>
    /// Records, frame by frame, the CoP, the modifiers sent to the platform and the head camera's
    /// local pose between StartRecording and StopRecording or a quit asked, then hands the computed
    /// result and the record to computedResultCallback. A quit asked while a report is exported is
    /// refused and left pending until the exporter quits.
    /// </summary>
    public class Analysis_Manager : PersistentSingleton<Analysis_Manager>
    {
        /// <summary>
        /// The head camera whose local pose is recorded. When null, the pose stays at the origin.
        /// </summary>
        public Transform headCamera;

        [SerializeField]
        private bool _verbose = false;

        public Action<AnalysisResult, AnalysisRecord> computedResultCallback;

        private AnalysisRecord _record;
        private bool _isExporting;
        private bool _shutdownInProgress;

        public static bool Verbose => Instance != null && Instance._verbose;

        /// <summary>
        /// True once a quit was asked; the report quits again when its export is done.
        /// </summary>
        public static bool IsShutdownInProgress()
        {
            return Instance != null && Instance._shutdownInProgress;
        }

        protected override void Awake()
        {
            base.Awake();

            if (!DuplicatedSingleton)
            {
                Application.wantsToQuit += WantsToQuit;
            }
        }

        protected override void OnDestroy()
        {
            if (Instance == this)
            {
                Application.wantsToQuit -= WantsToQuit;
            }

            base.OnDestroy();
        }

        private void Update()
        {
            if (_record == null || StaticVR_Manager.IsShutdownInProgress() || MotionVR_Manager.IsShutdownInProgress())
            {
                return;
            }

            _record.recordedData.Add(new RecordedData
            {
                date = DateTime.Now,
                staticVRCoG = StaticVR_Manager.GetCoP(),
                staticVRRealCoG = StaticVR_Manager.GetRealCoP(),
                motionVRLogicialModifiers = MotionVR_Manager.GetSentModifiers(),
                cameraLocalPosition = headCamera != null ? headCamera.localPosition : Vector3.zero,
                cameraLocalRotation = headCamera != null ? headCamera.localRotation : Quaternion.identity,
            });
        }

        /// <summary>
        /// Starts a new recording; a recording already running is dropped.
        /// </summary>
        public void StartRecording()
        {
            SolviraPackageDebug.Log("Start recording", "", Verbose, new[] { "Analysis" });

            _record = new AnalysisRecord();
        }

        /// <summary>
        /// Ends the recording and hands its result to computedResultCallback. Fewer than two
        /// samples give a null result.
        /// </summary>
        public void StopRecording()
        {
            if (_record == null)
            {
                return;
            }

            AnalysisRecord record = _record;
            _record = null;

            SolviraPackageDebug.Log("Stop recording", record.Count + " samples", Verbose, new[] { "Analysis" });

            computedResultCallback?.Invoke(record.Count < 2 ? null : new AnalysisResult(record), record);
        }

        public void StartExportation()
        {
            _isExporting = true;
        }

        public void StopExportation()
        {
            _isExporting = false;
        }

        /// <summary>
        /// Marks the shutdown, ends a running recording so that its report is exported, and
        /// refuses to quit while an export runs.
        /// </summary>
        private bool WantsToQuit()
        {
            _shutdownInProgress = true;

            StopRecording();

            if (_isExporting)
            {
                SolviraPackageDebug.Log("Quit delayed", "An exportation is in progress", Verbose, new[] { "Analysis" });
            }

            return !_isExporting;
        }
    }
}
