/*
 * Two tests run the engine host frame by frame. In the first, a MonoBehaviour processes a state
 * machine in each Update and records its state ID. The test checks that a Stop state holds its ID
 * and ends running without ending the host loop, while a Quit state does end the loop. The second
 * loads a scene twice and checks that Variables stays a single instance that keeps its settings.
 * Each test calls EngineHost.Reset before it builds any objects.
 */
using System;
using System.Collections.Generic;
using Solvira.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class EngineTests
{
    /// <summary>
    /// A state with an ID that hands over to the next state on each Process.
    /// </summary>
    private class Step : StateMachine.State
    {
        private readonly int _id;
        private readonly Func<StateMachine.State> _next;

        public Step(int id, Func<StateMachine.State> next)
        {
            _id = id;
            _next = next;
        }

        /// <summary>
        /// Process returns whatever the factory builds, so a chain of nested lambdas sets out the
        /// order of states one step at a time.
        /// </summary>
        public override StateMachine.State Process() => _next();

        public override int GetStateID() => _id;
    }

    /// <summary>
    /// Processes a machine once a frame, as the device managers do, and notes its state ID.
    /// </summary>
    private class MachineDriver : MonoBehaviour
    {
        public StateMachine Machine;
        public List<int> Ids = new List<int>();

        /// <summary>
        /// The ID is read after Process, so each entry is the state the machine reached in that
        /// frame's step, not the state it started the frame in.
        /// </summary>
        void Update()
        {
            Machine.Process();
            Ids.Add(Machine.GetStateID());
        }
    }

    [Fact]
    public void StateMachineStopsKeepingTheIdAndQuitEndsTheLoop()
    {
        EngineHost.Reset();
        MachineDriver driver = new GameObject("Driver").AddComponent<MachineDriver>();
        // Trace over four frames: Step 1 hands over to Step 2 (records 2), Step 2 hands over to
        // Stop(5) (records 5), and Stop then holds (5, 5). Step 1's own ID is never recorded.
        driver.Machine = new StateMachine(new Step(1, () => new Step(2, () => new StateMachine.Stop(5))));

        EngineHost.RunFrames(4);

        Assert.Equal(new[] { 2, 5, 5, 5 }, driver.Ids);
        Assert.False(driver.Machine.IsRunning());
        // Stop ends the machine but not the loop, so running until quit for 0.1 s returns false.
        Assert.False(EngineHost.RunUntilQuit(0.1f));

        // The driver keeps processing whatever machine its field holds, so swapping the field
        // swaps the machine mid-run.
        driver.Machine = new StateMachine(new Step(3, () => new StateMachine.Quit(7)));

        Assert.True(EngineHost.RunUntilQuit(5f));
        Assert.Equal(7, driver.Machine.GetStateID());
        Assert.False(driver.Machine.IsRunning());
    }

    [Fact]
    public void VariablesIsOneInstanceThatSurvivesASceneLoad()
    {
        EngineHost.Reset();
        EngineHost.RegisterScene("Session", () => new GameObject("Variables").AddComponent<Variables>());
        SceneManager.LoadScene("Session");
        Variables configured = Variables.GetSingleton();
        configured.tiltAngle = 12f;

        // The reload runs the scene factory again, which builds a second Variables. After one
        // frame the asserts expect only the first instance to be left, with its setting intact.
        SceneManager.LoadScene("Session");
        EngineHost.RunFrames(1);

        Assert.Same(configured, Variables.GetSingleton());
        Assert.Equal(12f, Variables.GetSingleton().tiltAngle);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Variables>());
    }
}
