/*
 * Holds session settings (mode, movements, durations, directions) in one component kept across
 * scene loads. Awake keeps the first instance and destroys later ones, and GetSingleton finds or
 * creates it on demand. Each duration getter returns its base value or, with randomDurations set,
 * a biased random value between the base value and its Max field.
 */
using UnityEngine;
using System;


public class Variables : MonoBehaviour
{
    public static Variables instance;

	// ---------------
	// --- SUBTYPE ---
	// ---------------
    [System.Serializable]
    public class Direction
    {
        public bool enabled = false;
        public float angle = -1;
    }

    // ----------------
	// --- ENUM TYPES ---
	// ----------------
    public enum Mode
    {
        Tilt,
        Impulsion,
        Flexible,
    }

    public enum Movements
    {
        Complete,
        Tilt,
        Axis,
        Manual
    }

    public enum Usage
    {
        Simplified,
        Advanced
    }

    public enum FlexibleMode
    {
        Still,
        Sway,
        Anteroposterior,
        Mediolateral
    }

    // -----------------
	// --- VARIABLES ---
	// -----------------
    public Mode mode = Mode.Tilt;
    public Movements movements = Movements.Complete;
    public Usage usage = Usage.Simplified;
    public float tiltAngle;
    public bool randomDurations = false;
    public float tiltDuration;
    public float tiltDurationMax;
    public float sustainDuration;
    public float sustainDurationMax;
    public float pauseDuration;
    public float pauseDurationMax;
    public FlexibleMode flexibleMode = FlexibleMode.Still;
    public float impulsionDuration;
    public float impulsionDurationMax;
    public bool limitedDuration = false;
    public int sessionDuration;
    public Direction[] directions;
    public bool swayReferencedVision = false;
    public bool specialVersionWithoutHeave = false;

    // ----------------
	// --- METHODS ---
	// ----------------
    void Awake()
    {
        if (instance == null || instance == this)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject); // prevent destruction if new scene after session
    }

    public static Variables GetSingleton()
    {
        // With no registered instance, one in the scene is searched for, and failing that a new
        // GameObject gets one; that component's Awake then registers it.
        if (instance == null)
        {
            Debug.Log("Null Variables instance!");
            // Try to guess the instance
            instance = FindObjectOfType<Variables>();

            // Still null, let's create an instance
            if (instance == null)
            {
                Debug.Log("Generated Variables instance!");
                var go = new GameObject("generated_Variables");
                instance = go.AddComponent<Variables>();
            }
        }

        return instance;
    }

    internal float GetRandomValue(float min, float max)
    {
        float x = UnityEngine.Random.value;
        // The logistic curve pushes values toward the ends, and the 1.004 scale and -0.002 offset
        // bring its output to about 0 at x=0 and about 1 at x=1.
        float res = 1.004f / (1f + Mathf.Exp(12f * (-x + 0.5f))) - 0.002f;
        // Two thirds curve and one third x soften the bias; for x=0.25 the curve gives about 0.046
        // and the blend about 0.114, 11% of the way from min to max.
        x = Mathf.Clamp01((2f * res + x) / 3f);
        return Mathf.Lerp(min, max, x);
    }

    /// <summary>
    /// With randomDurations off, each getter returns its base value and ignores the Max field.
    /// </summary>
    internal float GetImpulsionDuration()
    {
        if (randomDurations)
            return GetRandomValue(impulsionDuration, impulsionDurationMax);

        return impulsionDuration;
    }

	internal float GetTiltDuration(){
		if (randomDurations)
			return GetRandomValue (tiltDuration, tiltDurationMax);
		
		return tiltDuration;
	}

	internal float GetSustainDuration(){

		if (randomDurations)
			return GetRandomValue (sustainDuration, sustainDurationMax);

		return sustainDuration;
	}

	internal float GetPauseDuration(){

		if (randomDurations)
			return GetRandomValue (pauseDuration, pauseDurationMax);

		return pauseDuration;
	}
}
