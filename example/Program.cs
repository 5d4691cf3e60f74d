using System;
using System.IO;
using MotionPlatform;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;
using Solvira.PatientManager;
using UnityEngine;
using UnityEngine.Events;

// The start: builds the exercise scene as Unity would load it, presses play and prints what the
// program computes once a second until the session ends on its timer.
ExerciceManager exercice = null;
EngineHost.RegisterScene("Exercice", () =>
{
    new GameObject("GPSynchronizer").AddComponent<GPSynchronizer>();
    new GameObject("StaticVR_Manager").AddComponent<StaticVR_Manager>().usage = Usage.Optionnal;
    new GameObject("MotionVR_Manager").AddComponent<MotionVR_Manager>();
    new GameObject("QuitManager").AddComponent<QuitManager>();

    Variables variables = new GameObject("Variables").AddComponent<Variables>();
    variables.mode = Variables.Mode.Tilt;
    variables.tiltAngle = 6;
    variables.tiltDuration = 2;
    variables.sustainDuration = 2;
    variables.pauseDuration = 1;
    variables.impulsionDuration = 5;
    variables.limitedDuration = true;
    variables.sessionDuration = 30;
    variables.directions = new Variables.Direction[10];
    for (int i = 0; i < variables.directions.Length; i++)
    {
        variables.directions[i] = new Variables.Direction { enabled = true };
    }

    exercice = new GameObject("ExerciceManager").AddComponent<ExerciceManager>();
    exercice.OnTimerEnds = new UnityEvent();
    exercice.OnTimerEnds.AddListener(QuitManager.Quit);
});

EngineHost.LoadScene("Exercice");
EngineHost.RunFrames(1);
// The play button of the exercise screen.
exercice.IsStarted = true;

// Under the plates wrapper, the simulated patient leans forward for 5 s in every 10.
string platesControl = Environment.GetEnvironmentVariable("PLATES_CONTROL");
while (!EngineHost.RunUntilQuit(1f))
{
    if (platesControl != null)
    {
        File.WriteAllText(platesControl, (int)exercice.timeElapsed % 10 < 5 ? "L 8.75 8.75 8.75 8.75\nR 8.75 8.75 8.75 8.75\n" : "L 3 3 14.5 14.5\nR 3 3 14.5 14.5\n");
    }
    Vector2 cop = StaticVR.GetCoP();
    Console.WriteLine($"t {exercice.timeElapsed:F0} s | plates {(StaticVR.IsReady() ? "ready" : StaticVR.IsFound() ? "found" : "not found")}"
        + $" | CoP ({cop.x:F2}, {cop.y:F2}) weight {StaticVR.GetWeight():F1} | sent {MotionVR.GetModifiers()} | score {exercice.GetScore():F0}%");
    MotionPlatformDevice.Find()?.Report();
}
Console.WriteLine($"Session ended: score {exercice.GetScore():F0}%, {exercice.timeElapsed:F0} s");
