/*
 * Turns this object to face the target every frame, in the editor as well.
 */
using UnityEngine;
[ExecuteInEditMode]
public class LookAt : MonoBehaviour {
    public Transform target;
    void Update() {
        transform.LookAt(target);
    }
}
