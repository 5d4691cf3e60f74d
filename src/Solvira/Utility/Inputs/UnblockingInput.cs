using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Solvira.Utility.Inputs
{
    /// <summary>
    /// Polls every KeyCode itself instead of relying on Unity's per-frame key events, and compares
    /// the result with the previous poll.
    /// </summary>
    public class UnblockingInput
    {
        static int s_keycodeCount;

        List<KeyCode> s_pressed = new List<KeyCode>();
        List<KeyCode> s_pressedPrevious = new List<KeyCode>();

        long lastUpdateTime = 0;


        public UnblockingInput()
        {
            // Enum values are cast from 0 up to this count, so any KeyCode whose numeric value is
            // at or above the count is never polled.
            s_keycodeCount = Enum.GetValues(typeof(KeyCode)).Length;
            Update();
        }
        void Update()
        {
            // Repeated queries within the same tick reuse the last snapshot; a new poll moves the
            // current set into the previous set.
            if (lastUpdateTime != DateTime.Now.Ticks)
            {
                s_pressedPrevious = new List<KeyCode>(s_pressed);
                for (int i = 0; i < s_keycodeCount; i++)
                {
                    KeyCode keyCode = (KeyCode)i;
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
                lastUpdateTime = DateTime.Now.Ticks;
            }
        }

        public bool GetKeyDown(KeyCode keyCode)
        {
            Update();
            // True only between the poll that first saw the key and the next poll, so calling it
            // again in a later tick loses the edge.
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
