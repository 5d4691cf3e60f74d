using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;

public class LogoIdleAnimation : MonoBehaviour
{
    Stopwatch _stopwatch;
    RectTransform _rectTransform;

    // Start is called before the first frame update
    void Start()
    {
        _rectTransform = GetComponent<RectTransform>();
        _stopwatch = Stopwatch.StartNew();

        Animation();
    }

    // Update is called once per frame
    void Update()
    {
        Animation();
    }

    private void Animation()
    {
        if (_rectTransform)
        {
            _rectTransform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ScaleFromTime());
        }
    }

    /// <summary>
    /// The ends are not exact: x = 0 gives about 0.0006 and x = 1 about 0.9994.
    /// </summary>
    private float Ease(float x)
    {
        // approximation of a cubic Bézier curve with 0 < x < 1   (moins risqué que l'usage de AnymationCurve)
        return 1f / (1f + Mathf.Exp((-x + 0.5f) * 15f));
    }

    private float ScaleFromTime()
    {
        float elapsedTime = (float)_stopwatch.Elapsed.TotalSeconds;
        // Grows for 3 s, then breathes between 0.95 and 1.0 with a period of 2π s. Cos(0) gives
        // 1.0, so there is no jump at 3 s.
        if (_stopwatch.Elapsed.TotalSeconds < 3)
        {
            return Ease(elapsedTime / 3f);
        }
        else
        {
            return Mathf.Cos(elapsedTime - 3) * 0.025f + 0.975f;
        }
    }
}
