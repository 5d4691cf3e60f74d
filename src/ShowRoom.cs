/*
 * Poses a plate model for a display scene from the chosen PlatePosition, in edit mode too. Each
 * frame it sets the pivot's local position and Euler rotation, and shows only the arrow at the
 * index matching the position. Top and Bottom move the plate up or down. The eight compass
 * directions tilt it by 10°.
 */
using UnityEngine;


[ExecuteInEditMode]
public class ShowRoom : MonoBehaviour {
    public enum PlatePosition {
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


    public Transform plateBonePivot;
    public PlatePosition currentPosition;
    private PlatePosition nextPosition;

    public GameObject[] DirectionnalArrows;

    /// <summary>
    /// Base height 0.125, plus or minus 0.075 × coefficient for Top and Bottom. Update multiplies
    /// by 10, so Idle sits at 1.25 and Top at 2.0.
    /// </summary>
    public Vector3 GetPlatePosition(PlatePosition targetPosition, float coefficient = 1f) {
        switch (targetPosition) {
            case PlatePosition.Top: {
                return new Vector3(0, 0.125f + 0.075f * coefficient, 0);
            }
            case PlatePosition.Bottom: {
                return new Vector3(0, 0.125f - 0.075f * coefficient, 0);
            }
        }

        return new Vector3(0, 0.125f, 0);
    }

    /// <summary>
    /// The axes are normalized, so a diagonal splits the 10° into about 7.07° on each of two axes.
    /// Top falls through to no rotation, like Idle and Bottom.
    /// </summary>
    public Vector3 GetPlateRotation(PlatePosition targetPosition, float coefficient = 1f) {
        var angle = 10 * coefficient;
        switch (targetPosition) {
            case PlatePosition.Idle: {
                return new Vector3(0, 0, 0);
            }
            case PlatePosition.Front: {
                return (new Vector3(0, 0, -1)).normalized * angle;
            }
            case PlatePosition.FrontRight: {
                return (new Vector3(-1, 0, -1)).normalized * angle;
            }
            case PlatePosition.Right: {
                return (new Vector3(-1, 0, 0)).normalized * angle;
            }
            case PlatePosition.RearRight: {
                return (new Vector3(-1, 0, 1)).normalized * angle;
            }
            case PlatePosition.Rear: {
                return (new Vector3(0, 0, 1)).normalized * angle;
            }
            case PlatePosition.RearLeft: {
                return (new Vector3(1, 0, 1)).normalized * angle;
            }
            case PlatePosition.Left: {
                return (new Vector3(1, 0, 0)).normalized * angle;
            }
            case PlatePosition.FrontLeft: {
                return (new Vector3(1, 0, -1)).normalized * angle;
            }
            case PlatePosition.Bottom: {
                return new Vector3(0, 0, 0);
            }
        }

        return new Vector3(0, 0, 0);


    }


    public void Update() {
        plateBonePivot.localPosition = GetPlatePosition(currentPosition) * 10;
        plateBonePivot.localEulerAngles = GetPlateRotation(currentPosition);
        foreach (var VARIABLE in DirectionnalArrows)
        {
            // Every arrow is hidden first, so only the matching one ends up visible.
            VARIABLE?.SetActive(false);
        }

        // The index is the enum value, Idle included, so the array needs 11 entries for the
        // highest value, Bottom.
        DirectionnalArrows[(int)currentPosition]?.SetActive(true);
    }
}
