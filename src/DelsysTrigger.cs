using UnityEngine;

using Solvira.PatientManager;

public class DelsysTrigger : MonoBehaviour
{
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
    }
}
