/*
 * Holds a bool, an int, a float and an update flag that Setter writes.
 */
using UnityEngine;

public class PreviewManager : MonoBehaviour
{
    [SerializeField]
    public bool myBoolValue;

    [SerializeField]
    public int myIntValue;

    [SerializeField]
    public float myFloatValue;

    [SerializeField]
    public bool needUpdate;
}
