/*
 * Inspector-editable colours for labels and slider fill. The default disabled colour is the normal
 * grey at half alpha.
 */
using UnityEngine;

namespace Solvira.Utility.UI
{
    [System.Serializable]
    public class SimpleColorBlock
    {
        public Color normalColor = new Color(0.1960784f, 0.1960784f, 0.1960784f, 1);
        public Color fillColor = new Color(0.1215686f, 0.6431373f, 0.8705882f, 1);
        public Color disabledColor = new Color(0.1960784f, 0.1960784f, 0.1960784f, 0.5f);
    }
}
