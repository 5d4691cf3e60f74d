using System.Collections.Generic;

namespace Solvira.Device.Platform.Internal.Analysis
{
    /// <summary>
    /// The samples of one recording, in chronological order.
    /// </summary>
    public class AnalysisRecord
    {
        public List<RecordedData> recordedData = new List<RecordedData>();

        public int Count => recordedData.Count;
    }
}
