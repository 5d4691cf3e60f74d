/*
 * Every frame, in the editor too, copies the sibling SliderBlock's text into each listed Text,
 * fetching the component again each time.
 */
using UnityEngine;
using UnityEngine.UI;
using SolviraDevelopment.Parameters;

[RequireComponent(typeof(SliderBlock))]
[ExecuteInEditMode]
public class FillPlaceHoldersWithSlider : MonoBehaviour
{
    public Text[] placeholders;
    private SliderBlock target;

    void Update() {
        target = GetComponent<SliderBlock>();
        foreach (var t in placeholders)
        {
            t.text = target.GetText();
        }
    }
}
