/*
 * Copies values it receives into the linked PreviewManager, and calls Javascript.Ready once in
 * Start.
 */
using UnityEngine;

public class Setter : MonoBehaviour
{
    [SerializeField]
    PreviewManager _manager;

    void Start() => Javascript.Ready();

    /// <summary>
    /// Any nonzero int counts as true.
    /// </summary>
    public void SetBoolValue(int value) => _manager.myBoolValue = value != 0;
    public void SetIntValue(int value) => _manager.myIntValue = value;
    public void SetFloatValue(float value) => _manager.myFloatValue = value;
    public void NeedUpdate() => _manager.needUpdate = true;
}
