/*
 * Tilts and raises a platform model from the averaged centre of pressure. Each frame it takes the
 * recentred VR height, or the MultidisplayManager camera height when enableSecondScreenDisplay is
 * true. It then averages the last 10 clamped CoP samples to set the plate angles, the plate
 * position and the cylinder's length.
 */
using System.Collections.Generic;
using UnityEngine;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;
using Solvira.Math;

public class Plate : MonoBehaviour {

    private Vector2 modifier;
    public Transform cylinder;
    public Transform plate;
    public GameObject plateau;

    public float inclinaisonMax = 15f;
    public float height = 1.305f;
    List<Vector2> cops = new List<Vector2>();
    MultidisplayManager multidisplayManager;
    // Use this for initialization
    void Start () {
        multidisplayManager = FindObjectOfType<MultidisplayManager>();
    }
	
	// Update is called once per frame
	void Update () {
        float vrHeight = SteamVR_Recenter.CurrentRecenteredHeight;

        if (Settings.Exists("enableSecondScreenDisplay"))
        {
            if (Settings.GetBool("enableSecondScreenDisplay"))
            {
                if(multidisplayManager)
                {
                    vrHeight = multidisplayManager.cameraHeight;
                }
            }
            
        }



        // The height is 0.35 below the eye height with a floor of 0.5; a vrHeight of 1.7 puts the
        // plate at 1.35.
        height = Mathf.Max(vrHeight - 0.35f, 0.5f);
        if (height > 0)
        {
            cops.Add(StaticVR_Manager.ClampCoP(StaticVR.GetCoP()));

            while (cops.Count > 10) cops.RemoveAt(0);

            modifier = Probability.Average(cops);
            // Each averaged component scales inclinaisonMax, so an average of (0.5, 0) with the
            // default 15 tilts 7.5 degrees about X.
            plate.localEulerAngles = new Vector3(modifier.x, 0f, modifier.y) * inclinaisonMax;

            plate.parent.position = new Vector3(cylinder.position.x, height, cylinder.position.z);
            // Dividing by the parent's world Y scale makes the cylinder reach 0.03 below the plate
            // height in world units.
            cylinder.localScale = new Vector3(1f, (height - .03f) / cylinder.parent.lossyScale.y, 1f);
        }

        
    }
}
