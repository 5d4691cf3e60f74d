using UnityEngine;

/// <summary>
/// Sits on the headset's object, which the VR runtime moves, and keeps the headset's current height
/// above the floor of the play area for the scene's feedback (Plate places its plate from it).
/// </summary>
public class SteamVR_Recenter : MonoBehaviour
{
    /// <summary>
    /// Height in metres of the headset seen in the last frame; 0 until a headset was seen.
    /// </summary>
    public static float CurrentRecenteredHeight { get; private set; }

    void Update()
    {
        CurrentRecenteredHeight = transform.position.y;
    }
}
