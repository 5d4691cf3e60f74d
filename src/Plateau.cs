/*
 * Animates a tilting plate and a ball rolling on it from the two keyboard axes. Each frame the
 * input, minus a centre captured while C is held, tilts Base and places SphereTheorique at a
 * target from two curves. SphereReelle then chases that target with a step that keeps part of the
 * previous step. It is kept within distanceMax, follows the height curve and spins by the distance
 * it moved. The cylinder's height is set from the same height field.
 */
using UnityEngine;
using Solvira.Device.Platform;

public class Plateau : MonoBehaviour
{
    public Transform Base;
    public Transform SphereTheorique;
    public Transform SphereReelle;
    private Vector3 _inertia = Vector3.zero;

    public Vector2 modifier;
    public AnimationCurve PositionFromInclination;
    public AnimationCurve HeightFromDistance;
    public float distanceMax = 0.45f;
    public float inclinaisonMax = 25f;
    public float threshold = 0.2f;
    public float speedCoefficient = 5f;
    public float inertiaCoefficient = 0.5f;
    public float rotationCoefficient = 10f;

    public bool useInputs = false;
    public bool useRawInputs = false;

    public Vector2 modifierCenter;

    public Transform cylinder;

    public float height = 1.305f;

    private void Update()
    {
        // Always read from the smoothed axes first; useRawInputs overrides this with unsmoothed
        // values. Holding C makes the current reading the neutral centre.
        modifier = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));

        if (Input.GetKey(KeyCode.C))
        {
            modifierCenter = modifier;
        }
        Vector3 oldpos = SphereReelle.localPosition;


        if (useInputs)
        {
            modifier = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
        }
        if(useRawInputs)
        {
            modifier = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
        }
        float y = Mathf.Clamp((modifier - modifierCenter).y, -1, 1);
        float x = Mathf.Clamp((modifier - modifierCenter).x, -1, 1);

        // For a near-zero input, normalized returns a zero vector, so the target sits at the
        // centre.
        Vector3 dir = new Vector3(-y, 0, x).normalized;
        float dist = new Vector3(-y, 0, x).magnitude;
        // Below threshold the distance is reshaped by a curve over 0 to 1; at or above it, the
        // target goes to the rim. With a threshold of 0.2, an input of 0.1 evaluates the curve at
        // 0.5.
        if (dist <= threshold) dist = PositionFromInclination.Evaluate(dist / threshold);
        else dist = 1;


        SphereTheorique.localPosition = dir * dist * distanceMax + Vector3.up * HeightFromDistance.Evaluate(dist);


        // Full input on one axis tilts by inclinaisonMax, 25° by default.
        Base.localEulerAngles = new Vector3(x, 0, y) * inclinaisonMax;

        Vector3 position = SphereReelle.localPosition;
        Vector3 targetPosition = SphereTheorique.localPosition;
        // Step = error × dt × speed + previous step × inertiaCoefficient. With 0.5, the leftover
        // motion halves each frame once the error is gone.
        Vector3 inertie = (targetPosition - position) * Time.deltaTime * speedCoefficient + _inertia * inertiaCoefficient;

        SphereReelle.localPosition = SphereReelle.localPosition + inertie;
        _inertia = inertie;
        // The limit applies to the full 3D position, height included.
        if (SphereReelle.localPosition.magnitude > distanceMax)
            SphereReelle.localPosition = SphereReelle.localPosition.normalized * distanceMax;

        // The height is recomputed from the horizontal distance as a fraction of distanceMax,
        // replacing y.
        SphereReelle.localPosition = new Vector3(SphereReelle.localPosition.x, HeightFromDistance.Evaluate(new Vector2(SphereReelle.localPosition.x, SphereReelle.localPosition.z).magnitude / distanceMax), SphereReelle.localPosition.z);

        // Tiny residual velocities are zeroed so the ball settles completely.
        if (Mathf.Abs(_inertia.x) < 0.0001f)
        {
            _inertia.x = 0;
        }
        if (Mathf.Abs(_inertia.y) < 0.0001f)
        {
            _inertia.y = 0;
        }
        if (Mathf.Abs(_inertia.z) < 0.0001f)
        {
            _inertia.z = 0;
        }
        Vector3 movement = SphereReelle.localPosition - oldpos;
        movement.y = 0;
        Debug.DrawLine(SphereReelle.position, SphereReelle.position - movement.normalized);
        // Rolling: rotates about the reverse movement direction by an angle proportional to the
        // distance moved.
        SphereReelle.Rotate(-movement.normalized, -rotationCoefficient * movement.magnitude);
        // Pins this object at height, and scales the cylinder's y to the same value.
        transform.localPosition = new Vector3(transform.localPosition.x, height, transform.localPosition.z);

        cylinder.localScale = new Vector3(1, height, 1);
    }

    /// <summary>
    /// Rotates a vector by angle degrees about axis, around center; the overload below rotates
    /// around the origin.
    /// </summary>
    private Vector3 RotateVectorAroundPivot(Vector3 vector, float angle, Vector3 axis, Vector3 center)
    {
        return Quaternion.AngleAxis(angle, axis) * (vector - center) + center;
    }

    private Vector3 RotateVectorAroundPivot(Vector3 vector, float angle, Vector3 axis)
    {
        return Quaternion.AngleAxis(angle, axis) * vector;
    }
}
