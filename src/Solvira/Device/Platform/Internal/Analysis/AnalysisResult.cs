using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Solvira.Device.Platform.Internal.Analysis
{
    /// <summary>
    /// Posturographic measures of a record, computed on the CoP in mm: duration (s), area of the
    /// 95 % confidence ellipse (mm²), amplitude on each axis (mm, max - min), mean position (mm),
    /// linear speed (path length over duration, mm/s), angular speed around the mean position
    /// (°/s), and the main frequency (Hz) and maximal magnitude (mm) of the sway spectrum, with
    /// their three graphs.
    /// </summary>
    public class AnalysisResult
    {
        /// <summary>
        /// Chi-square value of 2 degrees of freedom at 95 %.
        /// </summary>
        private const float ConfidenceChiSquare = 5.991f;

        /// <summary>
        /// Highest frequency of the spectrum (Hz); sway lies well below it.
        /// </summary>
        private const float MaxFrequency = 10f;

        public double duration;
        public float confidenceEllipseRealArea;
        public Vector2 amplitude;
        public Vector2 averageRealCog;
        public float linearSpeed;
        public float angularSpeed;
        public float mainFrequency;
        public float maximalMagnitude;

        public AnalysisGraph frequencyGraphTexture;
        public AnalysisGraph statokinesigramGraphTexture;
        public AnalysisGraph confidenceEllipseGraphTexture;

        /// <summary>
        /// Needs at least two samples.
        /// </summary>
        public AnalysisResult(AnalysisRecord record)
        {
            int count = record.Count;
            Vector2[] cop = new Vector2[count];
            float[] times = new float[count];

            for (int i = 0; i < count; i++)
            {
                cop[i] = record.recordedData[i].staticVRRealCoG;
                times[i] = (float)(record.recordedData[i].date - record.recordedData[0].date).TotalSeconds;
                averageRealCog += cop[i] / count;
            }

            duration = times[count - 1];

            Vector2 min = cop[0];
            Vector2 max = cop[0];
            float pathLength = 0;
            double angle = 0;
            float sxx = 0, syy = 0, sxy = 0;

            for (int i = 0; i < count; i++)
            {
                Vector2 d = cop[i] - averageRealCog;
                min = new Vector2(Mathf.Min(min.x, cop[i].x), Mathf.Min(min.y, cop[i].y));
                max = new Vector2(Mathf.Max(max.x, cop[i].x), Mathf.Max(max.y, cop[i].y));
                sxx += d.x * d.x / count;
                syy += d.y * d.y / count;
                sxy += d.x * d.y / count;

                if (i > 0)
                {
                    Vector2 p = cop[i - 1] - averageRealCog;
                    pathLength += (cop[i] - cop[i - 1]).magnitude;
                    angle += System.Math.Abs(System.Math.Atan2(p.x * d.y - p.y * d.x, p.x * d.x + p.y * d.y));
                }
            }

            amplitude = max - min;
            linearSpeed = pathLength / (float)duration;
            angularSpeed = (float)(angle * 180.0 / System.Math.PI / duration);

            // The ellipse's semi-axes come from the eigenvalues of the covariance matrix.
            float halfTrace = (sxx + syy) / 2;
            float root = Mathf.Sqrt((sxx - syy) * (sxx - syy) / 4 + sxy * sxy);
            float a = Mathf.Sqrt(ConfidenceChiSquare * (halfTrace + root));
            float b = Mathf.Sqrt(ConfidenceChiSquare * Mathf.Max(halfTrace - root, 0));
            float orientation = (float)System.Math.Atan2(2 * sxy, sxx - syy) / 2;
            confidenceEllipseRealArea = Mathf.PI * a * b;

            Vector2[] ellipse = new Vector2[65];
            for (int i = 0; i < ellipse.Length; i++)
            {
                float phi = i * 2 * Mathf.PI / (ellipse.Length - 1);
                Vector2 e = new Vector2(a * Mathf.Cos(phi), b * Mathf.Sin(phi));
                ellipse[i] = averageRealCog + new Vector2(e.x * Mathf.Cos(orientation) - e.y * Mathf.Sin(orientation), e.x * Mathf.Sin(orientation) + e.y * Mathf.Cos(orientation));
            }

            // Discrete Fourier transform of the centred CoP over the sample times, at multiples of
            // 1 / duration. The magnitude is the sway amplitude (mm) at that frequency.
            List<Vector2> spectrum = new List<Vector2> { Vector2.zero };
            float highest = Mathf.Min(MaxFrequency, (count - 1) / (2 * (float)duration));

            for (int k = 1; k / duration <= highest; k++)
            {
                double frequency = k / duration;
                double xRe = 0, xIm = 0, yRe = 0, yIm = 0;

                for (int i = 0; i < count - 1; i++)
                {
                    double phase = 2 * System.Math.PI * frequency * times[i];
                    double dt = times[i + 1] - times[i];
                    Vector2 d = cop[i] - averageRealCog;
                    xRe += d.x * System.Math.Cos(phase) * dt;
                    xIm -= d.x * System.Math.Sin(phase) * dt;
                    yRe += d.y * System.Math.Cos(phase) * dt;
                    yIm -= d.y * System.Math.Sin(phase) * dt;
                }

                float magnitude = (float)(2 / duration * System.Math.Sqrt(xRe * xRe + xIm * xIm + yRe * yRe + yIm * yIm));
                spectrum.Add(new Vector2((float)frequency, magnitude));

                if (magnitude > maximalMagnitude)
                {
                    maximalMagnitude = magnitude;
                    mainFrequency = (float)frequency;
                }
            }

            float extent = 0;
            foreach (Vector2 point in cop.Concat(ellipse))
            {
                extent = Mathf.Max(extent, Mathf.Max(Mathf.Abs(point.x - averageRealCog.x), Mathf.Abs(point.y - averageRealCog.y)));
            }
            Vector2 corner = new Vector2(extent, extent) * 1.1f;

            frequencyGraphTexture = new AnalysisGraph(512, 256, Vector2.zero, new Vector2(highest, maximalMagnitude));
            frequencyGraphTexture.AddLine(spectrum.ToArray(), new Color(0, 0, 0));

            statokinesigramGraphTexture = new AnalysisGraph(512, 512, averageRealCog - corner, averageRealCog + corner);
            statokinesigramGraphTexture.AddLine(cop, new Color(0, 0, 0));

            confidenceEllipseGraphTexture = new AnalysisGraph(512, 512, averageRealCog - corner, averageRealCog + corner);
            confidenceEllipseGraphTexture.AddLine(ellipse, Color.red);
        }
    }
}
