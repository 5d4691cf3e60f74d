using UnityEngine;
using Solvira.PatientManager;

/// <summary>
/// Also runs in edit mode, so loading the object in the editor initialises as well.
/// </summary>
[ExecuteInEditMode]
public class GPSynchronizer : MonoBehaviour
{
    /// <summary>
    /// The settings are imported first: GPv3 reads its data folder and language from them.
    /// </summary>
    void Awake()
    {
        FileLoader.ImportLocalSettings(true);
        FileLoader.ImportDeviceSettings(true);
        FileLoader.ImportCommonSettings(true);
        Initialize(true);
    }
    public void Initialize(bool force = false) => GPv3.Initialize(force);
}
