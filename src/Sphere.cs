/*
 * Rolls a ball inside a circular area driven by the averaged centre of pressure. Each frame it
 * drops the ball onto the ground with a raycast, averages the last 10 clamped CoP samples into a
 * force, and moves the ball with decaying momentum inside spaceRadius minus sphereRadius. It then
 * rotates the ball to match the distance actually moved.
 */
using System.Collections.Generic;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;
using Solvira.Math;
using UnityEngine;

public class Sphere : MonoBehaviour {

    public float spaceRadius = 1.0f;
    public float sphereRadius = 0.5f;
    public float speed = 0.5f;
    public float fallingSpeed = 1.0f;
    public float weight = 1.0f;
    private float fallingDuration;

    List<Vector2> cops = new List<Vector2>();

    Vector2 lastForce;
    Vector2 currentForce;

	// Use this for initialization
	void Start () {
        lastForce = Vector2.zero;
	}
	
	// Update is called once per frame
	void Update () {
        PlaceOnGround();

        cops.Add(StaticVR_Manager.ClampCoP(StaticVR.GetCoP()));
        while (cops.Count > 10) cops.RemoveAt(0);

        Vector2 cop = Probability.Average(cops);

        Vector2 currentPosition = new Vector2(transform.localPosition.x, transform.localPosition.z);
        Vector2 nextPosition = cop;
        // The CoP's length, clamped to 0..1, blends a pull back toward the origin with the CoP
        // itself: a zero CoP pulls the ball home, and a CoP of length 1 or more pulls fully toward
        // the CoP.
        currentForce = Vector2.Lerp(-currentPosition, nextPosition, Mathf.Clamp01(nextPosition.magnitude)) * speed * Time.deltaTime;
        Vector2 elapsedDistance = SphereMovements(currentForce);

        RotateSphere(elapsedDistance);
    }

    public void AddForce(Vector2 force)
    {
        currentForce = force;
    }

    private void PlaceOnGround()
    {
        RaycastHit hit;
        // The ray starts one parent-up unit above the ball; with no hit, the ball keeps its
        // position.
        if (Physics.Raycast(transform.position + transform.parent.up, -transform.parent.up, out hit))
        {
            fallingDuration = 0;

            transform.position = hit.point + transform.parent.up * sphereRadius;
        }
    }

    private Vector2 SphereMovements(Vector2 force)
    {
        Vector2 movement = Vector2.zero;

        // A zero deltaTime, as when time is paused, skips the movement, so the momentum neither
        // moves the ball nor decays.
        if (Time.deltaTime > 0)
        {

            movement = MoveSphere(force + lastForce, Vector2.zero, spaceRadius);
            // Momentum gains force/weight, then keeps 90% each frame; with weight 1, a single push
            // of 1 leaves 0.9, then 0.81 on later frames.
            lastForce += force / weight;
            lastForce *= 0.9f;
        }

        return movement;
    }

    private Vector2 MoveSphere(Vector2 movement, Vector2 center, float radius)
    {
        Vector2 lastPosition = new Vector2(transform.localPosition.x, transform.localPosition.z);

        transform.localPosition += new Vector3(movement.x, 0, movement.y);

        // Beyond radius - sphereRadius from the centre in the horizontal plane, the ball is put
        // back on that circle along the same direction.
        if ((transform.localPosition - new Vector3(center.x, transform.localPosition.y, center.y)).magnitude > radius - sphereRadius)
        {
            transform.localPosition = (transform.localPosition - new Vector3(center.x, transform.localPosition.y, center.y)).normalized * (radius - sphereRadius) + new Vector3(center.x, transform.localPosition.y, center.y);
        }

        return new Vector2(transform.localPosition.x, transform.localPosition.z) - lastPosition;
    }

    private void RotateSphere(Vector2 elapsedDistance)
    {

        var movingDirection = new Vector3(elapsedDistance.x, 0, elapsedDistance.y).normalized;
        var axis = Vector3.up; //plane normal
        var rotationAxis = -Vector3.Cross(movingDirection, axis).normalized;
        // The angle is the distance over the circumference times 360 degrees; moving 0.1 on a 0.5
        // radius gives about 11.5 degrees.
        var angle = ((360 * elapsedDistance.magnitude) / (2 * Mathf.PI * sphereRadius));
        transform.Rotate(rotationAxis, angle, Space.World);
    }
}
