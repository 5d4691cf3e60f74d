/*
 * Turns an analysis result into a PDF report and a CSV of resampled raw data. Start registers
 * ComputedResults as the analysis manager's result callback and disables the report cameras. When
 * a result arrives, the user picks a save path; a coroutine fills the report canvas, enables the
 * cameras, reads back their target textures and writes one PDF page per camera, while the CSV is
 * written at once beside it. StartExportation runs before the save dialog, and StopExportation
 * runs when the dialog is cancelled or at the end of the coroutine, which also quits the
 * application if a shutdown was pending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Solvira.Device.Platform.Internal.Analysis;

namespace Solvira.Device.Platform.Internal.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class Atom_PosturographicReport : MonoBehaviour
    {
        /// <summary>
        /// Each camera renders one report page into its targetTexture; they stay disabled except
        /// while a report is captured.
        /// </summary>
        public Camera[] reportCameras;
        public Text RecordData;
        public UILineRenderer FrequencyGraph;
        /// <summary>
        /// Labels for the frequency graph's vertical axis, filled from 0 in steps of
        /// maximalMagnitude / 8.
        /// </summary>
        public Text[] VerticalAxisLabels;
        public Text DataText;
        public UILineRenderer StatokinesigramGraph;
        public UILineRenderer StatokinesigramElipseGraph;
        
        public RawImage FrequencyGraphImage;
        public RawImage StatokinesigramGraphImage;
        public RawImage StatokinesigramEllipseGraphImage;

        private void Start()
        {
            // Assigning rather than adding replaces any earlier callback on the manager, so only
            // this component receives results.
            Analysis_Manager.Instance.computedResultCallback = ComputedResults;

            foreach(Camera cameras in reportCameras)
            {
            	cameras.enabled = false;
            }
        }

        void ComputedResults(AnalysisResult result, AnalysisRecord rawRecord)
        {
            if (result == null)
            {
                SolviraPackageDebug.LogError("Can't display a null result", "", new[] { "Analysis" });
                return;
            }

            SolviraPackageDebug.Log("Start exportation", "", Analysis_Manager.Verbose, new[] { "Analysis" });


            // Marks an export as running before the dialog opens; each branch below leads to
            // StopExportation, directly or at the end of the coroutine.
            Analysis_Manager.Instance.StartExportation();

            string path = SFB.StandaloneFileBrowser.SaveFilePanel("Save report as...", "", "Report_" + DateTime.Now.ToString("yyyy_MM_dd - HH_mm_ss") + ".pdf", new[] { new SFB.ExtensionFilter("PDF", "pdf"), });
            
            if(!string.IsNullOrEmpty(path))
            {
                // The shutdown flag is read now and passed in, so whether to quit is decided from
                // the state at save time.
                StartCoroutine(ExportResult(result, path, Analysis_Manager.IsShutdownInProgress()));

                // The CSV goes next to the PDF: Report.pdf becomes Report.csv, and a path without
                // .pdf gets .csv appended. The 90 is the resampling rate in samples per second.
                ExportRawData(rawRecord, path.EndsWith(".pdf") ? Path.ChangeExtension(path, ".csv") : path + ".csv", 90);
            }
            else
            {
                // Nothing is exported, so a pending shutdown can go on.
                Analysis_Manager.Instance.StopExportation();
            }
        }

        System.Collections.IEnumerator ExportResult(AnalysisResult result, string pdfPath, bool wantsToQuit)
        {
            FillCanvas(result);

            foreach (var cameras in reportCameras)
            {
                cameras.enabled = true;
            }

            // Waits three frame ends after enabling the cameras so the filled canvas has been
            // rendered into their target textures before they are read.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            
            // Page order follows the reportCameras array.
            Texture2D[] images = reportCameras.ToList().Select(x => RenderTextureToTexture2D(x.targetTexture)).ToArray();
            
            sharpPDF.pdfDocument document = new sharpPDF.pdfDocument("Report", "Solvira");
            // Select is lazy; ToArray forces it so addPage runs for every image before createPDF.
            images.Select(x =>
            {
                var page = document.addPage(2100, 2970);
                page.addImage(x.EncodeToJPG(), 0, 0, page.height, page.width);
                return page;
            }).ToArray();

            document.createPDF(pdfPath);
            foreach (Texture2D image in images)
            {
                // The captures are Texture2D objects created at runtime, so they are destroyed
                // here once encoded.
                Destroy(image);
            }

            foreach (var cameras in reportCameras)
            {
                cameras.enabled = false;
            }

            if (wantsToQuit)
            {
                // A real-time wait, unaffected by timeScale, before the export is marked done and
                // the application quits.
                yield return new WaitForSecondsRealtime(3.0f);

                SolviraPackageDebug.Log("Exportation done", $"[Report] Exported as {pdfPath}\nReady to quit", Analysis_Manager.Verbose, new[] { "Analysis" });

                Analysis_Manager.Instance.StopExportation();
                Application.Quit();
            }
            else
            {
                SolviraPackageDebug.Log("Exportation done", $"[Report] Exported as {pdfPath}", Analysis_Manager.Verbose, new[] { "Analysis" });

                Analysis_Manager.Instance.StopExportation();
            }
        }
        
        /// <summary>
        /// Resamples the record onto a fixed time grid by linear interpolation between neighbouring
        /// samples and writes it as a semicolon-separated file. Records with fewer than two samples
        /// produce no file, and any exception is logged instead of thrown. The file starts with an
        /// empty line, then the header, then one row per grid step.
        /// </summary>
        private void ExportRawData(AnalysisRecord rawRecord, string path, float frequency = 90)
        {
            if (rawRecord.Count < 2)
            {
                return;
            }

            try
            {
                string data = "";

                DateTime recordStartTime = rawRecord.recordedData[0].date;
                // Duration spans the first to the last sample date; FindIndex below brackets each
                // grid time correctly only when samples are in date order.
                float recordDuration = (float)(rawRecord.recordedData.Last().date - recordStartTime).TotalSeconds;

                List<RecordedData> interpolatedRecords = new List<RecordedData>();

                // The step is 1 / frequency seconds, so at 90 rows are about 11.1 ms apart and a 2
                // s record gives about 180 rows; the end time is excluded, and float accumulation
                // can shift the last step slightly.
                for (float currentTime = 0; currentTime < recordDuration; currentTime += 1f / frequency)
                {
                    DateTime wantedDate = recordStartTime.AddSeconds(currentTime);

                    // firstIndex is the first sample later than the grid time and secondIndex the
                    // one before it; the clamps keep both in range, including FindIndex's -1.
                    int firstIndex = Mathf.Clamp(rawRecord.recordedData.FindIndex(x => x.date > wantedDate), 0, rawRecord.Count - 1);
                    int secondIndex = Mathf.Max(firstIndex - 1, 0);

                    long datesDifference1 = wantedDate.Ticks - rawRecord.recordedData[secondIndex].date.Ticks;
                    long datesDifference2 = rawRecord.recordedData[firstIndex].date.Ticks - rawRecord.recordedData[secondIndex].date.Ticks;

                    // Fraction of the way between the two samples, e.g. samples at 0 and 20 ms
                    // with a grid time of 10 ms give 0.5; identical dates give 0 instead of
                    // dividing by zero.
                    float time = (datesDifference2 == 0) ? 0 : ((float)datesDifference1 / (float)datesDifference2);

                    RecordedData interpolatedRecordedData = RecordedData.Lerp(rawRecord.recordedData[secondIndex], rawRecord.recordedData[firstIndex], time);
                    // The date is set to the exact grid time rather than an interpolated one.
                    interpolatedRecordedData.date = wantedDate;

                    interpolatedRecords.Add(interpolatedRecordedData);
                }

                string separator = ";";

                List<string> itemList = new List<string>()
                {
                    "Date (ms)",
                    "CoP - ML (AU)",
                    "CoP - AP (AU)",
                    
                    "CoP - ML (mm)",
                    "CoP - AP (mm)",
                    
                    "MotionVR - Pitch (°)",
                    "MotionVR - Roll (°)",
                    "MotionVR - Heave (mm)",

                    "MotionVR+ - Surge (AU)",

                    "Head - X (mm)",
                    "Head - Y (mm)",
                    "Head - Z (mm)",
                    "Head - Yaw (°)",
                    "Head - Pitch (°)",
                    "Head - Roll (°)",
                };

                var header = string.Join(separator, itemList);

                data += "\n" + header;

                List<string> outStuffs = new List<string>();
                for (int i = 0; i < interpolatedRecords.Count; i++)
                {
                    itemList = new List<string>();

                    // The first column is milliseconds since the first sample, rounded to whole
                    // numbers.
                    itemList.Add((interpolatedRecords[i].date - recordStartTime).TotalMilliseconds.ToString("F0"));

                    itemList.Add(interpolatedRecords[i].staticVRCoG.x.ToString("F3"));
                    itemList.Add(interpolatedRecords[i].staticVRCoG.y.ToString("F3"));

                    itemList.Add(interpolatedRecords[i].staticVRRealCoG.x.ToString("F1"));
                    itemList.Add(interpolatedRecords[i].staticVRRealCoG.y.ToString("F1"));

                    // Logical pitch and roll are scaled by 12 and heave by 75 to give the units
                    // named in the header.
                    itemList.Add((interpolatedRecords[i].motionVRLogicialModifiers.Pitch * 12.0f).ToString("F2"));
                    itemList.Add((interpolatedRecords[i].motionVRLogicialModifiers.Roll * 12.0f).ToString("F2"));
                    itemList.Add((interpolatedRecords[i].motionVRLogicialModifiers.Heave * 75.0f).ToString("F2"));

                    itemList.Add((interpolatedRecords[i].motionVRPlusSurge).ToString("F2"));

                    itemList.Add((interpolatedRecords[i].cameraLocalPosition.x * 1000.0f).ToString("F3"));
                    itemList.Add((interpolatedRecords[i].cameraLocalPosition.y * 1000.0f).ToString("F3"));
                    itemList.Add((interpolatedRecords[i].cameraLocalPosition.z * 1000.0f).ToString("F3"));

                    // Head yaw, pitch and roll come from the Euler y, z and x components, matching
                    // the header order.
                    itemList.Add((interpolatedRecords[i].cameraLocalRotation.eulerAngles.y).ToString("F1"));
                    itemList.Add((interpolatedRecords[i].cameraLocalRotation.eulerAngles.z).ToString("F1"));
                    itemList.Add((interpolatedRecords[i].cameraLocalRotation.eulerAngles.x).ToString("F1"));
                    
                    outStuffs.Add(string.Join(separator, itemList));
                }

                foreach (var item in outStuffs)
                {
                    data += "\n" + item;
                }

                File.WriteAllText(path, data);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Writes the result into the report canvas: title with product name and date, frequency
        /// graph, axis labels, a block of values, and the statokinesigram and ellipse graphs.
        /// DataText is positional, one value per line with blank lines between groups, so its order
        /// is fixed by this string.
        /// </summary>
        private void FillCanvas(AnalysisResult result)
        {
            RecordData.text = $"{Application.productName} - {DateTime.Now.ToString("dd/MM/yyyy")}";

            float maxMagnitude = result.maximalMagnitude;

            FrequencyGraphImage.texture = (Texture)result.frequencyGraphTexture.GeneratedTexture();
            
            for (int i = 0; i < VerticalAxisLabels.Length; i++)
            {
                Text label = VerticalAxisLabels[i];

                float tempValue = (i * maxMagnitude / 8.0f);
                // Labels use whole numbers once the maximum reaches 8 and two decimals below it;
                // with maximalMagnitude 4, label 3 reads 1.50.
                label.text = tempValue.ToString(maxMagnitude >= 8.0f ? "F0" : "F2");
            }

            // Seconds become ticks of 100 ns, so 75.4 s prints as 00:01:15; only the Hours,
            // Minutes and Seconds parts are shown.
            TimeSpan convertedDuration = new TimeSpan((long)System.Math.Round(result.duration * 10000000.0));

            DataText.text =
                (string.Format("{0:D2}:{1:D2}:{2:D2}", convertedDuration.Hours, convertedDuration.Minutes, convertedDuration.Seconds)) + "\n\n\n" +
                result.confidenceEllipseRealArea.ToString("F2") + "\n" +
                result.amplitude.x.ToString("F2") + "\n" +
                result.amplitude.y.ToString("F2") + "\n\n\n" +
                result.averageRealCog.x.ToString("F2") + "\n" +
                result.averageRealCog.y.ToString("F2") + "\n" +
                result.linearSpeed.ToString("F2") + "\n" +
                (result.angularSpeed <= 0.0f ? "Invalid data" : result.angularSpeed.ToString("F2")) + "\n" +
                result.mainFrequency.ToString("F2") + "\n";
            
            StatokinesigramGraphImage.texture = (Texture)result.statokinesigramGraphTexture.GeneratedTexture();
            StatokinesigramEllipseGraphImage.texture = (Texture)result.confidenceEllipseGraphTexture.GeneratedTexture();

        }

        /// <summary>
        /// Copies a render texture into a new RGB24 texture without mipmaps by making it the active
        /// render texture, since ReadPixels reads from the active one; the caller owns and destroys
        /// the result.
        /// </summary>
        private Texture2D RenderTextureToTexture2D(RenderTexture rTex)
        {
            Texture2D tex = new Texture2D(rTex.width, rTex.height, TextureFormat.RGB24, false);
            RenderTexture.active = rTex;
            tex.ReadPixels(new Rect(0, 0, rTex.width, rTex.height), 0, 0);
            tex.Apply();
            return tex;
        }
    }
}
