using UnityEngine;
using Solvira.PatientManager;

/// <summary>
/// Also runs in edit mode, so loading the object in the editor initialises as well.
/// </summary>
[ExecuteInEditMode]
public class GPSynchronizer : MonoBehaviour
{
    void Awake() => Initialize();
    public void Initialize(bool force = false) => GPv3.Initialize(force);
}
