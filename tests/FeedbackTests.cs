/*
 * Three tests check feedback objects and input. The first sets up an empty data folder, a
 * connected headset, a plates load and a scene with the plate feedback. It waits for a CoP to
 * appear and then compares the plate's rotation with the clamped CoP. The second rolls the ball of
 * a Sphere without plates and checks that it stays inside its starting radius. The third checks
 * that UnblockingInput reports key down, held and up once per frame.
 */
using System;
using System.IO;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;
using Solvira.PatientManager.Settings;
using Solvira.Utility.Inputs;
using UnityEngine;
using Valve.VR;
using Xunit;

public class FeedbackTests
{
    /// <summary>
    /// Needs the plates simulator: run under stubs/plates/run-with-plates.
    /// </summary>
    [Fact]
    public void PlateTiltsByTheCoPBelowTheHeadset()
    {
        EngineHost.Reset();
        SteamVRHost.Reset();
        // A new empty data folder and a cleared DeviceSettings make device settings load afresh
        // for this test.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("feedback").FullName);
        DeviceSettings.Singleton = null;
        string control = Environment.GetEnvironmentVariable("PLATES_CONTROL");
        Assert.False(string.IsNullOrEmpty(control), "PLATES_CONTROL is unset: run the tests under stubs/plates/run-with-plates");
        // The control file holds a rest line, a version line for each plate and then the loads.
        // The right plate carries more weight on its last two values.
        File.WriteAllText(control, "rest 300\nversion L 2.0.0\nversion R 2.0.0\nL 5 5 5 5\nR 5 5 15 15\n");
        SteamVRHost.SetDevice(0, ETrackedDeviceClass.HMD, "HMD-1", "generic_hmd");
        SteamVRHost.Connect(0);
        // The headset is device 0, at 1.7 m height with no rotation.
        SteamVRHost.SetPose(0, new Vector3(0f, 1.7f, 0f), Quaternion.identity);
        Transform plate = null;
        Transform cylinder = null;
        EngineHost.RegisterScene("Plate", () =>
        {
            new GameObject("StaticVR").AddComponent<StaticVR_Manager>();
            GameObject headset = new GameObject("Headset");
            headset.AddComponent<SteamVR_TrackedObject>().SetDeviceIndex(0);
            headset.AddComponent<SteamVR_Recenter>();
            Plate feedback = new GameObject("Feedback").AddComponent<Plate>();
            plate = new GameObject("Plate").transform;
            // The plate sits under a holder, which sits under the feedback object, so plate.parent
            // gives the holder's world height.
            plate.SetParent(new GameObject("PlateHolder").transform);
            plate.parent.SetParent(feedback.transform);
            cylinder = new GameObject("Cylinder").transform;
            cylinder.SetParent(feedback.transform);
            feedback.plate = plate;
            feedback.cylinder = cylinder;
        });

        EngineHost.LoadScene("Plate");
        // Ready comes before the first frames: wait for the load to show, then for Plate's average.
        for (int i = 0; i < 60 && StaticVR.GetCoP().magnitude < 0.05f; i++)
        {
            EngineHost.RunFor(0.5f);
        }
        EngineHost.RunFor(1f);

        Vector2 cop = StaticVR_Manager.ClampCoP(StaticVR.GetCoP());
        Assert.True(cop.magnitude > 0.05f);
        // X and Z are rotated by the CoP's x and y at 15° per unit; for example, CoP (0.1, 0.3)
        // gives Euler (1.5°, 0, 4.5°). Rotations are compared by where they send Vector3.one,
        // within 0.01.
        Vector3 expected = Quaternion.Euler(new Vector3(cop.x, 0f, cop.y) * 15f) * Vector3.one;
        Assert.True((plate.localRotation * Vector3.one - expected).magnitude < 1e-2f);
        Assert.Equal(1.35f, plate.parent.position.y, 3);
        Assert.Equal(1.32f, cylinder.localScale.y, 3);
    }

    [Fact]
    public void SphereStaysWithinItsSpace()
    {
        EngineHost.Reset();
        Sphere sphere = null;
        EngineHost.RegisterScene("Sphere", () =>
        {
            sphere = new GameObject("Ball").AddComponent<Sphere>();
            sphere.transform.SetParent(new GameObject("Disc").transform);
            // The ball starts 0.3 off centre along x.
            sphere.transform.localPosition = new Vector3(0.3f, 0f, 0f);
        });

        // Without plates the CoP is zero: the ball rolls back toward the centre, a little each
        // frame, and never out toward the rim.
        EngineHost.LoadScene("Sphere");
        float farthest = 0f;
        for (int i = 0; i < 20; i++)
        {
            EngineHost.RunFrames(1);
            Vector3 position = sphere.transform.localPosition;
            // Only x and z are used, so the radius is measured in the disc's plane.
            farthest = Mathf.Max(farthest, new Vector2(position.x, position.z).magnitude);
        }

        // The 1e-4 margin allows for float rounding. The final x below 0.299 shows the ball moved
        // inward.
        Assert.InRange(farthest, 0f, 0.3f + 1e-4f);
        Assert.True(sphere.transform.localPosition.x < 0.299f);
    }

    [Fact]
    public void UnblockingInputSeesDownHeldAndUpEdges()
    {
        EngineHost.Reset();
        UnblockingInput input = new UnblockingInput();

        // The first query of a frame polls again; queries within the frame, modifier checks
        // included, read the same poll.
        Input.SetKey(KeyCode.Space, true);
        EngineHost.RunFrames(1);
        // The key is set before the frame, so the first query of that frame sees it go down. The
        // repeated query and the modifier check read the same poll.
        Assert.True(input.GetKeyDown(KeyCode.Space));
        Assert.False(input.IsControlPressed());
        Assert.True(input.GetKeyDown(KeyCode.Space));
        EngineHost.RunFrames(1);
        // One frame later the key is no longer down, only held.
        Assert.False(input.GetKeyDown(KeyCode.Space));
        Assert.True(input.GetKey(KeyCode.Space));

        Input.SetKey(KeyCode.Space, false);
        EngineHost.RunFrames(1);
        Assert.True(input.GetKeyUp(KeyCode.Space));
        Assert.True(input.GetKeyUp(KeyCode.Space));
        EngineHost.RunFrames(1);
        // The up edge lasts one frame; after it the key is neither released nor held.
        Assert.False(input.GetKeyUp(KeyCode.Space));
        Assert.False(input.GetKey(KeyCode.Space));
    }
}
