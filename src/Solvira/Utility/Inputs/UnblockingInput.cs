using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Solvira.Utility.Inputs
{
    /// <summary>
    /// Polls every KeyCode itself instead of relying on Unity's per-frame key events, and compares
    /// the result with the poll of the previous frame.
    /// </summary>
    public class UnblockingInput
    {
        static KeyCode[] s_keycodes;

        List<KeyCode> s_pressed = new List<KeyCode>();
        List<KeyCode> s_pressedPrevious = new List<KeyCode>();

        int lastUpdateFrame = -1;


        public UnblockingInput()
        {
            // The enum's own values, so KeyCodes numbered past the member count are polled too.
            s_keycodes = (KeyCode[])Enum.GetValues(typeof(KeyCode));
            Update();
        }
        void Update()
        {
            // Repeated queries within the same frame reuse the last snapshot; the first poll of a
            // frame moves the current set into the previous set.
            if (lastUpdateFrame != Time.frameCount)
            {
                s_pressedPrevious = new List<KeyCode>(s_pressed);
                for (int i = 0; i < s_keycodes.Length; i++)
                {
                    KeyCode keyCode = s_keycodes[i];
                    if (Input.GetKey(keyCode))
                    {
                        if (!s_pressed.Contains(keyCode))
                        {
                            s_pressed.Add(keyCode);
                        }
                    } else if (s_pressed.Contains(keyCode))
                    {
                        s_pressed.Remove(keyCode);
                    }
                }
                lastUpdateFrame = Time.frameCount;
            }
        }

        public bool GetKeyDown(KeyCode keyCode)
        {
            Update();
            // True only during the frame whose poll first saw the key, so calling it again in a
            // later frame loses the edge.
            return s_pressed.Contains(keyCode) && !s_pressedPrevious.Contains(keyCode);
        }

        public bool GetKey(KeyCode keyCode)
        {
            Update();
            return s_pressed.Contains(keyCode);
        }

        public bool GetKeyUp(KeyCode keyCode)
        {
            Update();
            return !s_pressed.Contains(keyCode) && s_pressedPrevious.Contains(keyCode);

        }

        public bool IsControlPressed()
        {
            Update();
            return GetKey(KeyCode.LeftControl) || GetKey(KeyCode.RightControl);
        }

        public bool IsShiftPressed()
        {
            Update();
            return GetKey(KeyCode.RightShift) || GetKey(KeyCode.LeftShift);
        }
        public bool IsAltPressed()
        {
            Update();
            return GetKey(KeyCode.LeftAlt) || GetKey(KeyCode.RightAlt);
        }
    }
}
