using UnityEngine;
using System.IO.Compression;

public class TestCompression : MonoBehaviour
{
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        
    }
}
