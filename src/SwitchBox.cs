/*
 * Drives a multi-option switch whose cursor RectTransform covers one of optionCount equal cells.
 * Setting value fires OnValueChanged only when it changes. In the editor the cursor snaps to its
 * cell every frame. At runtime, Update sees that the value differs from the last one shown and
 * restarts a coroutine that slides the cursor there.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[ExecuteAlways]
public class SwitchBox : MonoBehaviour
{
    // --- Events
    [System.Serializable]
    public class UnityEventInt : UnityEvent<int> { };
    public UnityEventInt OnValueChanged = new UnityEventInt();


    

    // --- Attributes

    [SerializeField]
    int _value = 0;
    public int value
    {
        get => _value;
        set
        {
            if (_value != value)
            {
                _value = value;
                OnValueChanged.Invoke(value);
            }
        }
    }

    public int optionCount = 2;

    public RectTransform cursor;

    int previousValue;
    float delta;

    // --- Methods

    // Start is called before the first frame update
    void Start()
    {
        SetValueFeedbackEditor();
    }

    void Update()
    {
        // behaviour independent of editor mode
        if (!Application.isPlaying)
        {
            SetValueFeedbackEditor();
            return;
        }

        // runtime behaviour
        if (previousValue != _value)
        {
            this.StopAllCoroutines();
            this.StartCoroutine(MoveFeedBack(_value));
        }
    }

    /// <summary>
    /// Wraps from the last option back to 0; with 3 options, 2 becomes 0.
    /// </summary>
    public void ToggleValue() => value = (value + 1) % optionCount;

    IEnumerator MoveFeedBack(int value)
    {
        // The index becomes a 0..1 fraction: with 3 options, index 1 gives 0.5 and index 2 gives
        // 1, and one option or fewer maps to 0.
        yield return MoveFeedBack(optionCount <= 1 ? 0 : (float)value / (optionCount - 1));
    }

    IEnumerator MoveFeedBack(float toDelta)
    {
        float startDelta = delta;
        float duration = 0.1f * Mathf.Abs(toDelta - startDelta); // constant time per cell
        float time = 0;

        if (duration == 0)
        {
            // With no distance to cover, only previousValue is updated, which stops Update from
            // starting the coroutine again.
            previousValue = _value;
            yield break;
        }

        while (time <= duration)
        {
            delta = Mathf.Lerp(startDelta, toDelta, time / duration);
            SetValueFeedback(delta);
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }

        delta = toDelta;
        SetValueFeedback(delta);
        previousValue = _value;
    }

    void SetValueFeedbackEditor()
    {
        delta = optionCount <= 1 ? 0 : (float)_value / (optionCount - 1);
        SetValueFeedback(delta);
        previousValue = _value;
    }

    void SetValueFeedback(float deltaPosition)
    {
        // The cursor is one cell wide, so its left anchor spans only (n-1)/n; with 3 options and
        // delta 1 the anchors run from 0.667 to 1.
        float mapPosition = deltaPosition * ((float)(optionCount - 1) / optionCount); // the cursor center is not responsible of the position

        cursor.anchorMin = new Vector2(mapPosition, 0);
        cursor.anchorMax = new Vector2(mapPosition + 1f / optionCount, 1);
        cursor.anchoredPosition = Vector2.zero;
        cursor.sizeDelta = Vector2.zero;
    }
}
