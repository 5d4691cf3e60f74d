/*
 * Pairs two Unity sliders into a min-max duration range. Set sorts a requested pair, keeps the
 * ends at least threshold apart when randomDuration is on or collapses them to one value when it
 * is off, then writes the sliders and caches the result in _min and _max. SetValueMin and
 * SetValueMax round their input to steps, call Set, and raise OnValueChanged with the cached pair.
 * Update lays out the sliders and label each frame and repairs a gap that has fallen under
 * threshold.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MinMaxSlider : MonoBehaviour
{
    [System.Serializable]
    public class UnityEventMinMax : UnityEvent<float, float> { }

    /// <summary>
    /// When true, Set only reads the sliders back and raises OnValueChanged, and Update stops
    /// repairing the gap.
    /// </summary>
    public bool overrided = false;

    public Slider sliderMin, sliderMax;
    public Text label;
    public UnityEventMinMax OnValueChanged = new UnityEventMinMax();

    public bool randomDuration = true;

    public float threshold = 1;
    public float steps = 0.25f;

    private float _min, _max;

    public bool RandomDuration
    {
        get => randomDuration; 
        set => randomDuration = value;
    }

    public void Set(float min, float max)
    {
        if(!overrided)
        {
            float lower = Mathf.Min(min, max);
            float upper = Mathf.Max(min, max);
            min = lower;
            max = upper;

            // Example with threshold 1 and sliderMax showing 5: Set(4.5, 5) takes the else branch
            // below and raises max to 5.5, unless 5.5 reaches sliderMax.maxValue, in which case
            // max becomes maxValue and min maxValue - 1.
            if (randomDuration && min + threshold > max)
            {
                // A max that differs from sliderMax.value counts as the end that moved, so min
                // gives way; otherwise max gives way.
                if (max != sliderMax.value)
                {
                    // Near the bottom the pair is pinned at sliderMin.minValue and minValue +
                    // threshold.
                    if (max - threshold <= sliderMin.minValue)
                    {
                        min = sliderMin.minValue;
                        max = min + threshold;
                    }
                    else
                    {
                        min = max - threshold;
                    }
                }
                else
                {
                    if(min + threshold >= sliderMax.maxValue)
                    {
                        max = sliderMax.maxValue;
                        min = max - threshold;
                    }
                    else
                    {
                        max = min + threshold;
                    }
                }
            }

            if (randomDuration)
            {
                if (sliderMin.value != min)
                {
                    sliderMin.value = min;
                }
                if (sliderMax.value != max)
                {
                    sliderMax.value = max;
                }
            }
            else
            {
                // With fixed durations both ends collapse to max, so both sliders and the cache
                // hold one value.
                min = max;

                if (sliderMin.value != max)
                {
                    sliderMin.value = max;
                }
                if (sliderMax.value != min)
                {
                    sliderMax.value = min;
                }
            }

            _min = min;
            _max = max;
        }
        else
        {
            // The cache follows the sliders, so SetValueMin and SetValueMax report them too.
            _min = sliderMin.value;
            _max = sliderMax.value;
            OnValueChanged.Invoke(_min, _max);
        }
    }

    void Update()
    {
        // Slider anchorMax and label anchorMin share one split: 0.775 leaves the label room for a
        // range, 0.85 for a single value.
        sliderMin.GetComponent<RectTransform>().anchorMax = new Vector2(randomDuration ? 0.775f : 0.85f, 0.5f);
        sliderMax.GetComponent<RectTransform>().anchorMax = new Vector2(randomDuration ? 0.775f : 0.85f, 0.5f);
        label.GetComponent<RectTransform>().anchorMin = new Vector2(randomDuration ? 0.775f : 0.85f, 0);

        sliderMin.gameObject.SetActive(randomDuration);

        if (randomDuration && sliderMin.value + threshold > sliderMax.value && !overrided)
        {
            Set(sliderMin.value, sliderMax.value);
        }

        // Reads like "1.50s - 3.00s" with random durations, otherwise "3.00s" from sliderMax
        // alone.
        label.text = ((!randomDuration ? sliderMax.value.ToString("F2") : sliderMin.value.ToString("F2") + "s - " + sliderMax.value.ToString("F2")) + "s");
    }

    float Round(float value, float step)
    {
        // Snaps to the nearest multiple of step: Round(0.6, 0.25) is Mathf.Round(2.4) * 0.25 =
        // 0.5.
        return Mathf.Round(value / step) * step;
    }
    public void SetValueMin(float value)
    {
        if (randomDuration == false)
        {
            Set(Round(value, steps), Round(value, steps));
        }
        else
        {
            Set(Round(value, steps), sliderMax.value);
        }
        if (OnValueChanged != null)
        {
            OnValueChanged.Invoke(_min, _max);
        }
    }
    public void SetValueMax(float value)
    {
        if (randomDuration == false)
        {
            Set(Round(value, steps), Round(value, steps));
        }
        else
        {
            Set(sliderMin.value, Round(value, steps));
        }
        if (OnValueChanged != null)
        {
            OnValueChanged.Invoke(_min, _max);
        }
    }
}
