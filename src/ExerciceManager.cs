/*
 * Drives a motion platform through timed exercise cycles and sends it one clamped three-axis
 * modifier per frame while started. Update advances the cycle clock and the session clock. When a
 * limited session runs out it fires OnTimerEnds; otherwise it hands off to the update for the
 * selected mode. Tilt mode ramps out to a direction, holds, ramps back and pauses. Impulsion mode
 * follows the centre of pressure, then moves toward a direction in its last 0.25 s. Flexible mode
 * only follows the centre of pressure. Each cycle change shifts the positions previous ← current ←
 * next and snapshots durations and angles through ResetStoredValues. Stop eases the platform back
 * to zero over three seconds in a coroutine, unless the exercise is restarted first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class ExerciceManager : MonoBehaviour
{
    /// <summary>
    /// Values 1 to 10 map to entries 0 to 9 of the directions settings array through (int)p - 1;
    /// Idle is 0 and has no entry, so every array lookup must rule it out first.
    /// </summary>
    public enum Position
    {
        Idle,
        Front,
        FrontRight,
        Right,
        RearRight,
        Rear,
        RearLeft,
        Left,
        FrontLeft,
        Top,
        Bottom
    }
    private bool isStarted = false;
    public bool IsStarted { get { return isStarted; } set { isStarted = value; } }
    private bool isStopping = false;
    private bool isStopped = false;
    /// <summary>
    /// Position inside the current cycle, in seconds. Each mode wraps it by subtracting the cycle
    /// length, and Stop sets it to 0, which turns on the idle-branch upkeep in Update.
    /// </summary>
    private float time;
    /// <summary>
    /// Session clock compared with sessionDuration; it only grows here.
    /// </summary>
    internal float timeElapsed;

    public Position previousPosition;
    public Position currentPosition;
    public Position nextPosition;

    public LogicalModifiers currentPlatformPosition;

    /// <summary>
    /// Angles in degrees for the three positions GetPlatformPosition can resolve.
    /// previousLockedAngle is not recomputed by ResetStoredValues; it is carried over from the
    /// current angle when a cycle ends.
    /// </summary>
    private float previousLockedAngle;
    private float currentLockedAngle;
    private float nextLockedAngle;
    /// <summary>
    /// Phase durations frozen at each cycle change, so settings edited mid-cycle only apply from
    /// the next cycle on.
    /// </summary>
    private float lockedTiltDuration;
    private float lockedSustainDuration;
    private float lockedPauseDuration;
    private float lockedImpulsionDuration;

    public UnityEvent OnTimerEnds;
    /// <summary>
    /// Angle that yields a full-scale modifier of 1. GetPlatformPosition clamps through
    /// InverseLerp, so 6 gives 0.5 and anything at or above 12 gives 1.
    /// </summary>
    private const float maxTiltAngle = 12;

    void Start()
    {
        // Millisecond seeding gives at most 1000 different random sequences of directions.
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);
        IsStarted = false;
        previousPosition = Position.Idle;
        // Both are drawn from the enabled directions; next differs from current whenever more than
        // one direction is enabled.
        currentPosition = GetNextPosition(previousPosition);
        nextPosition = GetNextPosition(currentPosition);
        ResetStoredValues();
    }

    void OnDisabled() {
        Debug.Log("Disabled");
    }
    void OnDisable() {
        Debug.Log("Disable");
    }

    void Update()
    {
        if (IsStarted)
        {
            time += Time.deltaTime;
            timeElapsed += Time.deltaTime;

            // The timer only applies when limitedDuration is set and sessionDuration is positive.
            // Disabling the component stops Update, so no further modifiers are sent from here.
            if (Variables.GetSingleton().limitedDuration && Variables.GetSingleton().sessionDuration > 0 && timeElapsed > Variables.GetSingleton().sessionDuration) {
                Debug.Log("Stopped by timer");
                OnTimerEnds.Invoke();
                enabled = false;
                return;
            }
            // If the mode is unknown, the vector stays at zero and the platform is driven level.
            Vector3 platformPosition = new Vector3();
            switch (Variables.GetSingleton().mode)
            {
                case Variables.Mode.Tilt:
                    {
                        platformPosition = UpdateTiltMode();
                        break;
                    }
                case Variables.Mode.Impulsion:
                    {
                        platformPosition = UpdateImpulsionMode();
                        break;
                    }
                case Variables.Mode.Flexible:
                {
                    platformPosition = UpdateFlexibleOnlyMode();
                    break;
                }
                default:
                    Debug.LogError("No mode selected");
                    break;
            }

            // Score counting: started time with a centre-of-pressure magnitude under 0.3 counts as
            // inside, whatever the mode.
            if(StaticVR_Manager.GetFlexibleModeCoP().magnitude < 0.3f) {
                _timeIn += Time.deltaTime;
            }

            _timeTotal += Time.deltaTime;

            if (MotionVR.IsReady() && MotionVR_Manager.IsShutdownInProgress()==false) {
                // Each axis is clamped to [-1, 1] before sending. The sent value is also kept in
                // currentPlatformPosition.
                MotionVR.SendRawModifiers(currentPlatformPosition = new LogicalModifiers(Mathf.Clamp(platformPosition.x, -1, 1), Mathf.Clamp(platformPosition.y, -1, 1), Mathf.Clamp(platformPosition.z, -1, 1)));
            }
        }
        else
        {
            // While stopped, time is 0 after Stop, so each frame re-snapshots the settings and
            // replaces positions whose direction was disabled. Unless the stop coroutine is
            // running, it also resends MotionVR_Manager.GetSentModifiers().
            if (time <= 0)
            {
                ResetStoredValues();
                // Idle is tested first so that the lookup at (int)Idle - 1 = -1 never happens.
                if (currentPosition == Position.Idle || !Variables.GetSingleton().directions[(int)currentPosition - 1].enabled) currentPosition = GetNextPosition(currentPosition);
                if (nextPosition == Position.Idle || !Variables.GetSingleton().directions[(int)nextPosition - 1].enabled) nextPosition = GetNextPosition(currentPosition);
                if (MotionVR.IsReady() && !isStopping && MotionVR_Manager.IsShutdownInProgress() == false) {
                    MotionVR.SendRawModifiers(MotionVR_Manager.GetSentModifiers());
                }
            }
        }
    }

    /// <summary>
    /// Also calls Stop, so resetting the score eases the platform back to level.
    /// </summary>
    internal void ResetScore() {
        Stop();
        _timeIn = 0f;
        _timeTotal = 0f;
    }

    /// <summary>
    /// Percentage of started time spent inside; for example, 6 s inside out of 8 s gives 75. With
    /// no time recorded it returns 100.
    /// </summary>
    internal float GetScore()
    {
        if (_timeTotal != 0)
        {
            return _timeIn / _timeTotal * 100f;
        }
        return 100.0f;
    }

    /// <summary>
    /// Example with tilt 2, sustain 3 and pause 1: the cycle lasts 2+3+2+1 = 8 s. From 0 to 2 it
    /// ramps from Idle to current, from 2 to 5 it holds, from 5 to 7 it ramps back, and from 7 to 8
    /// it stays level. At 8 it wraps and the positions advance.
    /// </summary>
    private Vector3 UpdateTiltMode()
    {
        if (time >= GetTiltModeTotalTime())
        {
            // Subtracting instead of zeroing keeps the frame's overshoot in the new cycle.
            time = time - GetTiltModeTotalTime();
            previousPosition = currentPosition;
            previousLockedAngle = currentLockedAngle;
            currentPosition = nextPosition;
            nextPosition = GetNextPosition(currentPosition);
            // Must come after the positions shift, so the locked angles and durations belong to
            // the new current and next.
            ResetStoredValues();
        }
        Vector3 platformPosition = new Vector3();
        if (time < GetTiltTotalTime())
        {
            platformPosition = GetPlatformLerp(Position.Idle, currentPosition, GetTiltElapsedTimePercentage());
        }
        else if (time < GetSustainTotalTime())
        {
            platformPosition = GetPlatformPosition(currentPosition);
        }
        else if (time < GetReturnTotalTime())
        {
            platformPosition = GetPlatformLerp(currentPosition, Position.Idle, GetReturnElapsedTimePercentage());
        }
        else
        {
            platformPosition = GetPlatformPosition(Position.Idle);
        }
        return platformPosition;
    }

    /// <summary>
    /// Example with an impulsion duration of 6: from 0 to 1 it blends from the previous direction's
    /// full pose to the live centre of pressure, from 1 to 5.75 it follows the centre of pressure,
    /// and from 5.75 to 6 it moves to the current direction over 0.25 s.
    /// </summary>
    private Vector3 UpdateImpulsionMode()
    {
        if (time >= GetImpulsionModeTotalTime())
        {
            time = time - GetImpulsionModeTotalTime();
            // The new cycle ramps from where the last one ended, fully tilted to its direction.
            previousPosition = currentPosition;
            previousLockedAngle = currentLockedAngle;
            currentPosition = nextPosition;
            nextPosition = GetNextPosition(currentPosition);
            ResetStoredValues();
        }

        // The centre of pressure is scaled to 90%. Then Still zeroes both axes, Anteroposterior
        // zeroes x and Mediolateral zeroes y.
        Vector2 CoP = 0.9f * StaticVR_Manager.GetFlexibleModeCoP();
        if (Variables.instance.flexibleMode == Variables.FlexibleMode.Still) CoP = Vector2.zero;
        if (Variables.instance.flexibleMode == Variables.FlexibleMode.Anteroposterior) CoP.x = 0;
        if (Variables.instance.flexibleMode == Variables.FlexibleMode.Mediolateral) CoP.y = 0;

        Vector3 platformPosition= Vector3.zero;
        // The centre-of-pressure axes go into the modifier swapped (y first), pass through
        // ApplyFactors, and come back as Pitch in x and Roll in y.
        LogicalModifiers l = MotionVR_Manager.ApplyFactors(new LogicalModifiers(CoP.y, CoP.x,0));
        Vector3 cop = new Vector3(l.Pitch, l.Roll, 0);
        if (time < GetResetTotalTime())
        {
            // After Stop, previousPosition is Idle, so the blend starts from level. If previous
            // equals current (only one direction enabled), the current angle is used, because
            // GetPlatformPosition checks current first.
            platformPosition = Vector3.Lerp(GetPlatformPosition(previousPosition), cop, GetResetElapsedTimePercentage());
        }
        else if (time < GetFlexibleTotalTime())
        {
            platformPosition = cop;
        }
        else
        {
            platformPosition = Vector3.Lerp(cop,  GetPlatformPosition(currentPosition), GetImpulsionElapsedTimePercentage());
        }
        return platformPosition;
    }
    /// <summary>
    /// Pins time to 0, so switching to another mode starts that mode at the beginning of its cycle.
    /// Unlike Impulsion, there is no 0.9 scaling and no per-axis masking.
    /// </summary>
    private Vector3 UpdateFlexibleOnlyMode() {
        time = 0;
        Vector2 CoP = StaticVR_Manager.GetFlexibleModeCoP();
        LogicalModifiers l = MotionVR_Manager.ApplyFactors(new LogicalModifiers(CoP.y, CoP.x,0));
        Vector3 cop = new Vector3(l.Pitch, l.Roll, 0);
        return cop;
    }

    private Vector3 GetPlatformLerp(Position from, Position to, float delta)
    {
        return Vector3.Lerp(GetPlatformPosition(from), GetPlatformPosition(to), delta);
    }

    /// <summary>
    /// Idle gives 0. Otherwise it reads the per-direction angle, where -1 means use the global tilt
    /// (see ResetStoredValues).
    /// </summary>
    private static float GetAngleForPosition(Position p)
    {
        if (p == Position.Idle) return 0;
        int index = (int)p - 1;
        return Variables.GetSingleton().directions[index].angle;
    }

    /// <summary>
    /// Only Idle, current, previous and next can be resolved, because only their angles are locked.
    /// Any other position throws. The first match wins: current, then previous, then next.
    /// </summary>
    private Vector3 GetPlatformPosition(Position p)
    {
        float angle;
        if (p == Position.Idle) angle = 0;
        else if (p == currentPosition)
        {
            angle = currentLockedAngle;
        }
        else if (p == previousPosition)
        {
            angle = previousLockedAngle;
        }
        else if (p == nextPosition)
        {
            angle = nextLockedAngle;
        }
        else
        {
            throw new KeyNotFoundException("GetPlatformPosition expects the position to be the current, the next, the previous or idle position");
        }
        // The sign pattern is scaled by angle/12. For example, FrontRight at 6° gives (0.5, 0.5,
        // 0). Diagonals are not normalized, so both axes reach 1 at full angle.
        return PlatformPositionToVector3( p) * Mathf.InverseLerp(0, maxTiltAngle, angle);
    }

    /// <summary>
    /// x is positive toward the front, y toward the right, z toward the top.
    /// </summary>
    private Vector3 PlatformPositionToVector3(Position p)
    {
        switch (p)
        {
            case Position.Idle: return new Vector3(0, 0, 0);
            case Position.Front: return new Vector3(1, 0, 0);
            case Position.FrontRight: return new Vector3(1, 1, 0);
            case Position.Right: return new Vector3(0, 1, 0);
            case Position.RearRight: return new Vector3(-1, 1, 0);
            case Position.Rear: return new Vector3(-1, 0, 0);
            case Position.RearLeft: return new Vector3(-1, -1, 0);
            case Position.Left: return new Vector3(0, -1, 0);
            case Position.FrontLeft: return new Vector3(1, -1, 0);
            case Position.Top: return new Vector3(0, 0, 1);
            case Position.Bottom: return new Vector3(0, 0, -1);
            default: return new Vector3(0, 0, 0);
        }
    }

    /// <summary>
    /// Angle rule: a specific angle of -1 takes the global tilt, otherwise the smaller of the two
    /// is used. With a global tilt of 10: 8 gives 8, 15 gives 10, and -1 gives 10.
    /// </summary>
    private void ResetStoredValues()
    {
        lockedTiltDuration = Variables.GetSingleton().GetTiltDuration();
        lockedSustainDuration = Variables.GetSingleton().GetSustainDuration();
        lockedPauseDuration = Variables.GetSingleton().GetPauseDuration();
        lockedImpulsionDuration = Variables.GetSingleton().GetImpulsionDuration();
        float globalTilt = Variables.GetSingleton().tiltAngle;
        float specificTilt = GetAngleForPosition(currentPosition);
        currentLockedAngle = specificTilt == -1 ? globalTilt : Mathf.Min(specificTilt, globalTilt);
        specificTilt = GetAngleForPosition(nextPosition);
        nextLockedAngle = specificTilt == -1 ? globalTilt : Mathf.Min(specificTilt, globalTilt);
    }

    /// <summary>
    /// Phase ends measured from the start of the cycle; the return ramp reuses the tilt duration.
    /// </summary>
    private float GetTiltTotalTime()
    {
        return lockedTiltDuration;
    }

    private float GetSustainTotalTime()
    {
        return lockedTiltDuration + lockedSustainDuration;
    }

    private float GetReturnTotalTime()
    {
        return lockedTiltDuration + lockedSustainDuration + lockedTiltDuration;
    }

    private float GetTiltModeTotalTime()
    {
        return lockedTiltDuration + lockedSustainDuration + lockedTiltDuration + lockedPauseDuration;
    }
    public float GetTiltElapsedTimePercentage()
    {
        return Mathf.Clamp01(time / lockedTiltDuration);
    }
    public float GetSustainElapsedTimePercentage()
    {
        // A zero-length sustain is treated as a step from 0 to 1, which avoids dividing by zero.
        return Mathf.Clamp01(lockedSustainDuration > 0 ? (time - GetTiltTotalTime()) / lockedSustainDuration : time < GetSustainTotalTime() ? 0 : 1);
    }
    public float GetReturnElapsedTimePercentage()
    {
        return Mathf.Clamp01((time - GetSustainTotalTime()) / lockedTiltDuration);
    }
    public float GetPauseElapsedTimePercentage()
    {
        // Same zero-length handling for the pause.
        return Mathf.Clamp01(lockedPauseDuration > 0 ? (time - GetReturnTotalTime()) / lockedPauseDuration : time < GetTiltModeTotalTime() ? 0 : 1);
    }

    /// <summary>
    /// The reset phase is fixed at 1 s. The follow phase ends 0.25 s before the cycle ends, so with
    /// a duration of 6 it spans 1 to 5.75, which is 4.75 s.
    /// </summary>
    private float GetResetTotalTime()
    {
        return 1f;
    }
    private float GetResetDuration()
    {
        return 1f;
    }
    private float GetFlexibleTotalTime()
    {
        return lockedImpulsionDuration -0.25f;
    }

    private float GetFlexibleDuration()
    {
        return lockedImpulsionDuration - 0.25f - 1f;
    }
    private float GetImpulsionModeTotalTime()
    {
        return lockedImpulsionDuration;
    }
    private float GetImpulsionDuration()
    {
        return 0.25f;
    }
    public float GetResetElapsedTimePercentage()
    {
        return Mathf.Clamp01(time / GetResetDuration());
    }
    public float GetFlexibleElapsedTimePercentage()
    {
        return Mathf.Clamp01((time - GetResetTotalTime()) / GetFlexibleDuration());
    }
    public float GetImpulsionElapsedTimePercentage()
    {
        return Mathf.Clamp01((time - GetFlexibleTotalTime()) / GetImpulsionDuration());
    }

    /// <summary>
    /// Collects the enabled directions as enum values 1 to 10. None enabled gives Idle; one gives
    /// that one, even if it equals current. Otherwise current is removed and one of the rest is
    /// picked uniformly, since Random.Range with ints excludes its upper bound.
    /// </summary>
    private Position GetNextPosition(Position current = Position.Idle)
    {
        List<int> enabledPositions = new List<int>();
        for (int i = 0; i < Variables.GetSingleton().directions.Length; i++)
        {
            if (Variables.GetSingleton().directions[i].enabled && i < Enum.GetValues(typeof(Position)).Length - 1)
            {
                enabledPositions.Add(i + 1);
            }
        }
        if (enabledPositions.Count == 0)
        {
            return Position.Idle;
        }
        if (enabledPositions.Count == 1)
        {
            return (Position)enabledPositions[0];
        }
        if (enabledPositions.Contains((int)current)) enabledPositions.Remove((int)current);
        return (Position)enabledPositions[UnityEngine.Random.Range(0, enabledPositions.Count)];
    }

    /// <summary>
    /// The isStopping guard keeps repeated calls from starting a second coroutine. Setting
    /// previousPosition to Idle makes the next impulsion cycle blend from level.
    /// </summary>
    public void Stop()
    {
        if (!isStopping)
        {
            previousPosition = Position.Idle;
            time = 0;
            isStopping = true;
            IsStarted = false;
            StartCoroutine(Stopping());
        }
    }

    /// <summary>
    /// Captures the platform's modifiers once, then sends a per-frame blend toward zero driven by
    /// elapsed frame time; at 1.5 s it is halfway. It ends with a non-raw send of zero.
    /// </summary>
    private IEnumerator Stopping()
    {
        LogicalModifiers currentPos = MotionVR.GetModifiers();
        time = 0;
        float movingTime = 0;
        while (movingTime < 3)
        {
            // A restart cancels the easing and clears both flags, so Stop can run again.
            if (IsStarted)
            {
                isStopping = false;
                isStopped = false;
                yield break;
            }
            movingTime += Time.deltaTime;
            if (MotionVR.IsReady() && MotionVR_Manager.IsShutdownInProgress()==false) {
                MotionVR_Manager.SendRawModifiers(LogicalModifiers.Lerp(currentPos, new LogicalModifiers(0, 0, 0), movingTime / 3));
            }
            yield return new WaitForEndOfFrame();
        }
        if (MotionVR.IsReady() && MotionVR_Manager.IsShutdownInProgress()==false) {
            MotionVR_Manager.SendModifiers(new LogicalModifiers(0, 0, 0));
        }
        isStopping = false;
        isStopped = true;
        yield return null;
    }

    /// <summary>
    /// Sets isStopping without starting the coroutine, which also suppresses the idle-branch resend
    /// in Update.
    /// </summary>
    void OnApplicationQuit()
    {
        previousPosition = Position.Idle;
        time = 0;
        isStopping = true;
        IsStarted = false;
    }

    /// <summary>
    /// Score accumulators, cleared only by ResetScore.
    /// </summary>
    private float _timeIn = 0f;
    private float _timeTotal = 0f;
}
