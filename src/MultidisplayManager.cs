using UnityEngine;

/// <summary>
/// The second-screen display, used instead of the headset when settings.cfg has
/// enableSecondScreenDisplay=true. Its camera shows the scene from cameraHeight.
/// </summary>
public class MultidisplayManager : MonoBehaviour
{
    /// <summary>
    /// Height in metres of the second-screen camera. The default puts Plate's plate at its
    /// default height of 1.305.
    /// </summary>
    public float cameraHeight = 1.655f;
}
