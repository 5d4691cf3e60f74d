/*
 * Raises each component of a vector to the given power independently.
 */
using UnityEngine;

public static class Extension
{
    public static Vector3 Pow(this Vector3 v, float e)
    {
        return new Vector3(Mathf.Pow(v.x, e), Mathf.Pow(v.y, e), Mathf.Pow(v.z, e));
    }
}
