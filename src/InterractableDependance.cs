/*
 * Keeps this object's Selectable interactable exactly when target is, copying the state in Start
 * and again every LateUpdate, in edit mode too; with target null nothing changes.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(Selectable))]
public class InterractableDependance : MonoBehaviour
{
    Selectable graphic;
    public Selectable target;

    public void Start()
    {
        graphic = GetComponent<Selectable>();
        if (target != null)
        {
            graphic.interactable = target.interactable;
        }
    }
    public void LateUpdate()
    {
        if (target != null)
        {
            graphic.interactable = target.interactable;
        }
    }
}
