/*
 * Tests how the tracker manager turns devices reported by a simulated SteamVR host into scene
 * objects. LoadScene builds a play area, a manager whose prefab is injected by reflection, and a
 * follower Tracker under the play area, then runs the first frame. The tests then add, connect,
 * disconnect and pose devices on SteamVRHost and check the objects, counts and events that result.
 * A tracker that returns with the same serial gets its old object back, and a device counts as a
 * tracker by its model string even when its class is Controller.
 */
using System.Collections.Generic;
using System.Reflection;
using Solvira.Device.Tracker;
using UnityEngine;
using Valve.VR;
using Xunit;

public class TrackerTests
{
    /// <summary>
    /// Model string that marks a device as a tracker; the controller test gives it to a Controller
    /// device and expects that device to be counted.
    /// </summary>
    private const string TrackerModel = "{htc}vr_tracker_vive_3_0";

    private TrackerManager _manager;
    private Transform _playArea;
    private Tracker _follower;

    /// <summary>
    /// Loads a scene with a play area and a TrackerManager whose prefab is set as in the inspector,
    /// then runs its first frame (the search of Start).
    /// </summary>
    private void LoadScene(uint followerIndex = 0)
    {
        EngineHost.RegisterScene("Trackers", () =>
        {
            _playArea = new GameObject("PlayArea").AddComponent<SteamVR_PlayArea>().transform;
            _manager = new GameObject("TrackerManager").AddComponent<TrackerManager>();
            // The prefab field is private, so it is set by reflection on the manager the scene has
            // just created, before Start runs on the first frame.
            typeof(TrackerManager).GetField("_trackerPrefab", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(_manager, new GameObject("TrackerModel"));
            _follower = new GameObject("Follower").AddComponent<Tracker>();
            _follower.transform.SetParent(_playArea);
            // The index picks which connected tracker the follower copies, in connection order.
            _follower.index = followerIndex;
        });
        EngineHost.LoadScene("Trackers");
        EngineHost.RunFrames(1);
    }

    private static void AddTracker(uint index, string serial)
    {
        // Registering only describes the device; the manager sees it once Connect is called for
        // its index.
        SteamVRHost.SetDevice(index, ETrackedDeviceClass.GenericTracker, serial, TrackerModel);
    }

    [Fact]
    public void TwoConnectedTrackersGetTwoRepresentations()
    {
        EngineHost.Reset();
        SteamVRHost.Reset();
        LoadScene();
        List<GameObject> created = new List<GameObject>();
        _manager.NewTrackerConnected.AddListener(created.Add);

        AddTracker(1, "LHR-1");
        AddTracker(2, "LHR-2");
        SteamVRHost.Connect(1);
        SteamVRHost.Connect(2);

        Assert.Equal(2, TrackerManager.Count);
        Assert.Equal(2, created.Count);
        // Each connection creates its own object, and both objects are placed under the play area.
        Assert.NotSame(created[0], created[1]);
        Assert.All(created, representation => Assert.Same(_playArea, representation.transform.parent));
    }

    [Fact]
    public void TrackerBackAtAnotherIndexReusesItsObject()
    {
        EngineHost.Reset();
        SteamVRHost.Reset();
        LoadScene();
        AddTracker(1, "LHR-1");
        AddTracker(2, "LHR-2");
        SteamVRHost.Connect(1);
        SteamVRHost.Connect(2);
        GameObject first = TrackerManager.GetTracker(0).gameObject;
        List<GameObject> reconnected = new List<GameObject>();
        _manager.TrackerReconnected.AddListener(reconnected.Add);

        // Disconnecting keeps the object but deactivates it, and the count drops to 1.
        SteamVRHost.Disconnect(1);
        Assert.Equal(1, TrackerManager.Count);
        Assert.False(first.activeSelf);

        // The same serial at index 5 brings back the deactivated object through TrackerReconnected
        // instead of creating a new one.
        AddTracker(5, "LHR-1");
        SteamVRHost.Connect(5);

        Assert.Equal(new[] { first }, reconnected);
        Assert.True(first.activeSelf);
        Assert.Equal(2, TrackerManager.Count);
    }

    [Fact]
    public void AnotherTrackerAtAFreedIndexIsRegisteredAndTheFirstGetsANewObject()
    {
        EngineHost.Reset();
        SteamVRHost.Reset();
        LoadScene();
        List<GameObject> created = new List<GameObject>();
        _manager.NewTrackerConnected.AddListener(created.Add);
        AddTracker(1, "LHR-1");
        SteamVRHost.Connect(1);
        SteamVRHost.Disconnect(1);

        // A different serial at index 1 is a new tracker: a second object is created and becomes
        // tracker 0, while the count stays at 1.
        AddTracker(1, "LHR-2");
        SteamVRHost.Connect(1);
        Assert.Equal(2, created.Count);
        Assert.Equal(1, TrackerManager.Count);
        Assert.Same(created[1].transform, TrackerManager.GetTracker(0));

        // The first tracker back elsewhere no longer finds an entry at index 1.
        AddTracker(5, "LHR-1");
        // So a third object is created for LHR-1, and the count reaches 2.
        SteamVRHost.Connect(5);
        Assert.Equal(3, created.Count);
        Assert.Equal(2, TrackerManager.Count);
    }

    [Fact]
    public void TrackerWithIndexOneFollowsTheSecondConnectedTracker()
    {
        EngineHost.Reset();
        SteamVRHost.Reset();
        AddTracker(1, "LHR-1");
        AddTracker(2, "LHR-2");
        SteamVRHost.Connect(1);
        SteamVRHost.Connect(2);
        // Distinct poses let the check below tell which tracker the follower copied.
        SteamVRHost.SetPose(1, new Vector3(1f, 0.1f, 0f), Quaternion.identity);
        SteamVRHost.SetPose(2, new Vector3(-0.5f, 1.2f, 0.3f), Quaternion.identity);

        // Both trackers were connected before the scene: Start's search finds them.
        LoadScene(1);
        // Extra frames let the follower take up the pose of the second connected tracker; its
        // position must match that pose to within 1e-4.
        EngineHost.RunFrames(3);

        Assert.True(_follower.gameObject.activeSelf);
        Assert.True((_follower.transform.position - new Vector3(-0.5f, 1.2f, 0.3f)).magnitude < 1e-4f);
    }

    [Fact]
    public void ControllerIsATrackerOnlyByItsModel()
    {
        EngineHost.Reset();
        SteamVRHost.Reset();
        LoadScene();

        // A controller with a controller model string is not counted; the same class with the
        // tracker model string is.
        SteamVRHost.SetDevice(3, ETrackedDeviceClass.Controller, "LHR-C", "vr_controller_vive_1_5");
        SteamVRHost.Connect(3);
        Assert.Equal(0, TrackerManager.Count);

        SteamVRHost.SetDevice(4, ETrackedDeviceClass.Controller, "LHR-T", TrackerModel);
        SteamVRHost.Connect(4);
        Assert.Equal(1, TrackerManager.Count);
    }
}
