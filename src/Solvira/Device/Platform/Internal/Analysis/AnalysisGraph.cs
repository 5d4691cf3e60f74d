/*
 * Rasterises polylines into a texture. AddLine stores each point array with its colour, and
 * GeneratedTexture first paints every pixel white. It then walks each line segment by segment,
 * maps both ends through ToPixel and plots evenly spaced points between them. Lines are drawn in
 * the order they were added, so a later line covers an earlier one where they cross.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvira.Device.Platform.Internal.Analysis
{
    /// <summary>
    /// A graph of polylines in data units, drawn on a white texture: the area from min to max
    /// fills the texture. A range of zero size is widened to one unit.
    /// </summary>
    public class AnalysisGraph
    {
        private readonly int _width;
        private readonly int _height;
        private readonly Vector2 _min;
        private readonly Vector2 _size;
        private readonly List<Vector2[]> _lines = new List<Vector2[]>();
        private readonly List<Color> _colors = new List<Color>();

        public AnalysisGraph(int width, int height, Vector2 min, Vector2 max)
        {
            _width = width;
            _height = height;
            _min = min;
            // For example, min (2, 5) and max (2, 9) give a size of (1, 4), so ToPixel never
            // divides by zero; a max below min also falls back to 1.
            _size = new Vector2(max.x > min.x ? max.x - min.x : 1, max.y > min.y ? max.y - min.y : 1);
        }

        public void AddLine(Vector2[] points, Color color)
        {
            _lines.Add(points);
            _colors.Add(color);
        }

        public Texture2D GeneratedTexture()
        {
            Texture2D texture = new Texture2D(_width, _height, TextureFormat.RGB24, false);

            for (int x = 0; x < _width; x++)
            {
                for (int y = 0; y < _height; y++)
                {
                    texture.SetPixel(x, y, Color.white);
                }
            }

            for (int l = 0; l < _lines.Count; l++)
            {
                // Starts at 1 because each step draws the segment from the previous point, so an
                // array of zero or one point draws nothing.
                for (int i = 1; i < _lines[l].Length; i++)
                {
                    Vector2 from = ToPixel(_lines[l][i - 1]);
                    Vector2 to = ToPixel(_lines[l][i]);
                    // The step count is the longer pixel extent of the segment, so plotted points
                    // sit about one pixel apart and leave no gaps; a segment from (0, 0) to (10,
                    // 3) gets 10 steps and 11 points. The minimum of 1 stops a zero-length segment
                    // from dividing by zero.
                    int steps = Mathf.Max(1, Mathf.RoundToInt(Mathf.Max(Mathf.Abs(to.x - from.x), Mathf.Abs(to.y - from.y))));

                    for (int s = 0; s <= steps; s++)
                    {
                        Vector2 pixel = Vector2.Lerp(from, to, (float)s / steps);
                        int x = Mathf.RoundToInt(pixel.x);
                        int y = Mathf.RoundToInt(pixel.y);

                        // Points outside min..max map off the texture and are skipped rather than
                        // clamped to its edge.
                        if (x >= 0 && x < _width && y >= 0 && y < _height)
                        {
                            texture.SetPixel(x, y, _colors[l]);
                        }
                    }
                }
            }

            texture.Apply();
            return texture;
        }

        private Vector2 ToPixel(Vector2 point)
        {
            // Maps min to pixel 0 and max to width - 1 or height - 1; with width 512, a point
            // halfway across lands at 255.5, which the caller rounds to the nearest pixel.
            return new Vector2((point.x - _min.x) / _size.x * (_width - 1), (point.y - _min.y) / _size.y * (_height - 1));
        }
    }
}
