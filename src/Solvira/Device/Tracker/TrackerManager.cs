/*
 * Keeps one scene object per SteamVR tracker, keyed by OpenVR device index and linked to its
 * serial number, so a tracker keeps its object across disconnects and reconnects. The
 * DeviceConnected event, subscribed in Awake, and the polling scan in SearchForTrackers both feed
 * OnDeviceConnected. It ignores devices that are not trackers, instantiates the prefab for a new
 * serial or reuses the object of a known one, and raises the matching UnityEvent. Update moves
 * every Tracker component found under the play area onto the connected tracker at its index, and
 * rescans about once a second while fewer than trackersRequired trackers are connected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR;
using Solvira.Tools;

namespace Solvira.Device.Tracker
{
    public class TrackerManager : PersistentSingleton<TrackerManager>
    {
        #region Properties

        /// <summary>
        /// Without it, Awake logs an error and OnDeviceConnected skips new serials, while serials
        /// already known still reuse their existing instance.
        /// </summary>
        [Tooltip("The tracker prefab which will be instantiated when a new tracker is connected(containing for example the model of the tracker).")]
        [SerializeField]
        private GameObject _trackerPrefab;

        private static Transform _trackerContainer;
        /// <summary>
        /// The cached transform is shared by all instances. Unity's null check treats a destroyed
        /// object as null, so the lookup runs again once the play area is gone. If it finds
        /// nothing, Instantiate puts trackers at the scene root.
        /// </summary>
        private static Transform TrackerContainer
        {
            get
            {
                if (_trackerContainer == null)
                {
                    _trackerContainer = FindObjectOfType<SteamVR_PlayArea>()?.transform;
                }
                return _trackerContainer;
            }
        }

        [System.Serializable]
        public class UnityEventGameObject : UnityEvent<GameObject>
        { };
        public UnityEventGameObject NewTrackerConnected = new UnityEventGameObject();
        public UnityEventGameObject TrackerReconnected = new UnityEventGameObject();
        public UnityEventGameObject TrackerDisconnected = new UnityEventGameObject();

        /// <summary>
        /// Keyed by OpenVR device index. Disconnected trackers stay in the dictionary with
        /// Connected set to false, until another tracker connects at their index.
        /// </summary>
        private Dictionary<uint, TrackerInfo> _trackers = new Dictionary<uint, TrackerInfo>();

        /// <summary>
        /// Reverse map kept in step with _trackers: it lets a returning serial be found at its old
        /// index and lets SearchForTrackers skip serials it already knows.
        /// </summary>
        private Dictionary<string, uint> _serialNumberToIndex = new Dictionary<string, uint>();

        /// <summary>
        /// While Count is below this value, Update keeps rescanning; zero turns rescanning off.
        /// </summary>
        public int trackersRequired = 0;

        public static bool Verbose => Projects.GetProject()?.PackageData?.tracker_verbose ?? false;

        private float _timeSinceLastSearch = 0f;

        /// <summary>
        /// This is a value type, so a changed copy taken from _trackers must be written back, as
        /// the disconnect path does.
        /// </summary>
        public struct TrackerInfo
        {
            public bool Connected;
            public string SerialNumber;
            public GameObject Representation;
            public SteamVR_TrackedObject TrackedObjectComponent;
        }

        #endregion

        #region Methods


        #region Monobehaviour methods
        /// <summary>
        /// A duplicate singleton returns before it subscribes, so only one manager handles device
        /// events.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (DuplicatedSingleton)
            {
                return;
            }

            if (_trackerPrefab == null)
            {
                SolviraPackageDebug.LogError("Can't start trackers detection", "Tracker prefab not set !", nameof(TrackerManager));
            }

            _trackers = new Dictionary<uint, TrackerInfo>();
            _serialNumberToIndex = new Dictionary<string, uint>();

            SteamVR_Events.DeviceConnected.Listen(OnDeviceConnected);
        }

        /// <summary>
        /// Scans once at startup so trackers that are already connected are registered without
        /// waiting for an event.
        /// </summary>
        private void Start()
        {
            if (TrackerContainer == null)
            {
                SolviraPackageDebug.LogWarning("Can't find the CameraRig", "Trackers will be created under the scene's root.", Verbose, nameof(TrackerManager));
            }

            SearchForTrackers();
        }

        private void Update()
        {
            // Tracker.index counts connected entries only, in the order _trackers yields its
            // values. If the entries come as keys 3 (disconnected), 5 and 7, then index 1 selects
            // key 7, and index 2 is out of range, so that component is parked under the play area
            // and hidden.
            if (TrackerContainer)
            {
                foreach (var item in GetRecursiveComponentsInChildren<Tracker>(TrackerContainer))
                {
                    // The range test comes first so that GetTrackerInfo does not log its
                    // out-of-range error every frame.
                    TrackerInfo? tracker = item.index < GetTrackersCount(false) ? GetTrackerInfo(item.index) : null;

                    if (tracker?.Connected == true)
                    {
                        item.transform.SetParent(tracker?.Representation.transform);
                        item.gameObject.SetActive(true);
                    }
                    else
                    {
                        item.transform.SetParent(TrackerContainer);
                        item.gameObject.SetActive(false);
                    }

                    // Zeroing the local pose puts the object exactly on its tracker, or on the
                    // play-area origin while it is hidden.
                    item.transform.localPosition = Vector3.zero;
                    item.transform.localRotation = Quaternion.identity;
                }
            }

            // Because SearchForTrackers resets the timer, scans happen at most about once per
            // second.
            if (trackersRequired > Count)
            {
                _timeSinceLastSearch += Time.deltaTime;
                if (_timeSinceLastSearch > 1.0f) SearchForTrackers();
            }
        }

        #endregion

        #region STEAMVR

        /// <summary> The number of connected trackers </summary>
        public static int Count
        {
            get { return (PersistentSingleton<TrackerManager>.Instance?.GetTrackersCount(false)) ?? 0; }
        }
        /// <summary>
        /// Checking Count first returns null without the error that the instance overload logs.
        /// </summary>
        public static Transform GetTracker(uint index)
        {
            if (index >= Count) return null;
            return PersistentSingleton<TrackerManager>.Instance?.GetTracker(index, false);
        }
        internal int GetTrackersCount(bool showDisconnected = false)
        {
            if (showDisconnected) return _trackers.Count;
            return _trackers.Values.ToList().FindAll(x => x.Connected).Count;
        }

        /// <summary>
        /// The index is a position in the list of values, filtered to connected entries unless
        /// showDisconnected is set. It is not the OpenVR index used as the dictionary key.
        /// </summary>
        internal Transform GetTracker(uint index, bool showDisconnected = false)
        {
            if (index < 0 || index >= GetTrackersCount(showDisconnected))
            {
                SolviraPackageDebug.LogError("Can't get tracker", "Index out of range !", nameof(TrackerManager));
                return null;
            }

            if (showDisconnected) return _trackers.Values.ToList()[(int)index].Representation?.transform;
            return _trackers.Values.ToList().FindAll(x => x.Connected)[(int)index].Representation?.transform;
        }


        public TrackerInfo? GetTrackerInfo(uint index, bool showDisconnected = false)
        {
            if (index < 0 || index >= GetTrackersCount(showDisconnected))
            {
                SolviraPackageDebug.LogError("Can't get tracker", "Index out of range !", nameof(TrackerManager));
                return null;
            }

            if (showDisconnected) return _trackers.Values.ToList()[(int)index];
            return _trackers.Values.ToList().FindAll(x => x.Connected)[(int)index];
        }

        /// <summary>
        /// Gathers T from the transform and all its descendants, depth first, including inactive
        /// children; Union drops duplicates.
        /// </summary>
        private T[] GetRecursiveComponentsInChildren<T>(Transform transform)
        {
            List<T> di = transform.GetComponents<T>().ToList();
            foreach (Transform item in transform)
            {
                di = di.Union(GetRecursiveComponentsInChildren<T>(item)).ToList();
            }
            return di.ToArray();
        }

        /// <summary>
        /// On connect, the OpenVR index becomes the dictionary key. On disconnect, the entry stays
        /// but is flagged as not connected.
        /// </summary>
        private void OnDeviceConnected(int steamVRIndex, bool connected)
        {
            if (OpenVR.System == null)
            {
                SolviraPackageDebug.LogError("Can't initialized TrackerMaganer !", "OpenVR system not found but needed.", nameof(TrackerManager));
                return;
            }

            uint index = (uint)steamVRIndex;

            if (connected)
            {
                //filter non-tracker and tracker with ligthouseError
                (bool isTracker, ETrackedPropertyError error) = IsTracker((uint)steamVRIndex);

                // Devices that are neither GenericTracker nor Controller, or whose render model
                // name lacks "tracker" or can't be read, are ignored.
                if (!isTracker) return;

                (string serial, ETrackedPropertyError serialError) = GetSerialNumber(index);
                if (serialError != ETrackedPropertyError.TrackedProp_Success)
                {
                    SolviraPackageDebug.LogError("Cannot get informations about connected tracker.", $"Reason: {serialError.ToString()}", nameof(TrackerManager));
                    return;
                }

                SolviraPackageDebug.Log("Tracker connected", "Index:" + steamVRIndex + " (" + serial + ")", Verbose, nameof(TrackerManager));

                TrackerInfo info = default;
                uint uSerialIndex;
                UnityEventGameObject eventToInvoke;

                // A known serial is the same tracker coming back, possibly at another OpenVR
                // index, so its object and SteamVR_TrackedObject are reused.
                bool isReconnect = _serialNumberToIndex.TryGetValue(serial, out uSerialIndex);
                if (isReconnect)
                {
                    info = _trackers[uSerialIndex];
                    info.Representation.SetActive(true);
                    // Must run before the entry is set below, so the tracker does not stay at its
                    // old index as well.
                    _trackers.Remove(_serialNumberToIndex[serial]);
                    _serialNumberToIndex.Remove(serial);

                    eventToInvoke = TrackerReconnected;
                }
                else
                {
                    if (_trackerPrefab == null)
                    {
                        SolviraPackageDebug.LogError("Can't instantiate connected tracker", "Tracker prefab not set !", Verbose, nameof(TrackerManager));
                        return;
                    }

                    info.SerialNumber = serial;
                    info.Representation = Instantiate(_trackerPrefab, TrackerContainer);
                    info.Representation.name = _trackerPrefab.name + "_" + serial;
                    info.TrackedObjectComponent = info.Representation.AddComponent<SteamVR_TrackedObject>();

                    eventToInvoke = NewTrackerConnected;
                }

                info.TrackedObjectComponent.SetDeviceIndex(steamVRIndex);
                info.Connected = true;
                // Another tracker that left this index gives it up, so its serial no longer
                // points here.
                if (_trackers.TryGetValue(index, out TrackerInfo previous))
                {
                    _serialNumberToIndex.Remove(previous.SerialNumber);
                }
                // Both maps change together, keeping one entry per index and one index per serial.
                // For example, a tracker that left index 4 and returns at index 6 loses its key-4
                // entry above and is stored at key 6.
                _trackers[index] = info;
                _serialNumberToIndex.Add(info.SerialNumber, index);

                // The maps are already updated, so listeners see the tracker in Count and
                // GetTracker.
                eventToInvoke.Invoke(info.Representation);
            }
            else
            {
                // The entry and its serial mapping stay, so the same serial coming back later
                // counts as a reconnect.
                TrackerInfo info;
                if (_trackers.TryGetValue(index, out info))
                {
                    SolviraPackageDebug.Log("Tracker disconnected", "Index:" + index, Verbose, nameof(TrackerManager));
                    info.Representation.SetActive(false);
                    info.Connected = false;
                    _trackers[index] = info;

                    TrackerDisconnected.Invoke(info.Representation);
                }
            }
        }

        /// <summary>
        /// Probes OpenVR indices 0 to 15 and passes each tracker with an unknown serial to
        /// OnDeviceConnected, with its real connection state. Known serials are skipped, including
        /// disconnected ones.
        /// </summary>
        private void SearchForTrackers()
        {
            _timeSinceLastSearch = 0f;

            for (uint i = 0; i < 16; i++)
            {
                (string serial, ETrackedPropertyError serialError) = GetSerialNumber(i);
                if (serialError == ETrackedPropertyError.TrackedProp_Success)
                {
                    (bool isTracker, ETrackedPropertyError error) = IsTracker(i);
                    if (isTracker)
                    {
                        if (!_serialNumberToIndex.ContainsKey(serial))
                        {
                            OnDeviceConnected((int)i, IsDeviceConnected(i));
                        }
                    }
                }
            }
        }


        private static bool IsDeviceConnected(uint openVRIndex)
        {
            return OpenVR.System.IsTrackedDeviceConnected(openVRIndex);
        }

        /// <summary>
        /// Any exception, for example when OpenVR.System is null, is returned as
        /// TrackedProp_InvalidOperation, so callers treat the device as unreadable.
        /// </summary>
        private static (string, ETrackedPropertyError) GetSerialNumber(uint openVRIndex)
        {
            try
            {
                StringBuilder sb = new StringBuilder(64);

                ETrackedPropertyError pError = ETrackedPropertyError.TrackedProp_Success;
                OpenVR.System.GetStringTrackedDeviceProperty(openVRIndex,
                                        ETrackedDeviceProperty.Prop_SerialNumber_String,
                                        sb,
                                        64,
                                        ref pError);


                return (pError == ETrackedPropertyError.TrackedProp_Success ? sb.ToString() : null, pError);
            }
            catch (System.Exception)
            {
                return (null, ETrackedPropertyError.TrackedProp_InvalidOperation);
            }
        }

        private static (string, ETrackedPropertyError) GetRenderModelName(uint openVRIndex)
        {
            ETrackedPropertyError pError = ETrackedPropertyError.TrackedProp_Success;
            StringBuilder sb = new StringBuilder(64);
            OpenVR.System.GetStringTrackedDeviceProperty(openVRIndex,
                                    ETrackedDeviceProperty.Prop_RenderModelName_String,
                                    sb,
                                    64,
                                    ref pError);

            return (pError == ETrackedPropertyError.TrackedProp_Success ? sb.ToString() : null, pError);
        }

        /// <summary>
        /// The "tracker" test on the render model name is case-sensitive; if the name can't be
        /// read, this returns false with that read's error.
        /// </summary>
        private static (bool, ETrackedPropertyError) IsTracker(uint openVRIndex)
        {
            ETrackedDeviceClass trackedClass = (OpenVR.System.GetTrackedDeviceClass(openVRIndex));

            //Get the name of the RenderModel(in which there always seems to be the word "tracker")
            (string renderModelName, ETrackedPropertyError error) = GetRenderModelName(openVRIndex);
            if (error != ETrackedPropertyError.TrackedProp_Success)
            {
                return (false, error);
            }

            return (renderModelName.Contains("tracker") && (trackedClass == ETrackedDeviceClass.GenericTracker || trackedClass == ETrackedDeviceClass.Controller), ETrackedPropertyError.TrackedProp_Success);
        }
        #endregion

        #endregion
    }
}
