/*
 * Declares UnityEvent subclasses passing either a Color or three floats.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[Serializable]
public class ColorChangedEvent : UnityEvent<Color>
{ }

public class HSVChangedEvent : UnityEvent<float, float, float>
{ }
