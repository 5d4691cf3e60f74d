/*
 * Two end-of-frame waits after Start, re-invokes the Toggle's onValueChanged with its current
 * state; an off toggle fires only when triggerOffValue is set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[ExecuteInEditMode]
[RequireComponent(typeof(Toggle))]
public class TriggerToggleEventOnStart : MonoBehaviour
{
    public bool triggerOffValue;

    Toggle target;

    IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();

        target = GetComponent<Toggle>();

        yield return new WaitForEndOfFrame();

        if (triggerOffValue || target.isOn == true)
        {
            target.onValueChanged.Invoke(target.isOn);
        }
    }
}
