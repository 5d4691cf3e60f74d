using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine.Events;

namespace Solvira.PatientManager
{
    /// <summary>
    /// The link with the launcher that started the program. The launcher writes one command a line
    /// on the program's standard input: play, pause, stop, quit, or a JSON object of parameter
    /// values. The first line marks the link as established. A thread reads the lines, and Update
    /// raises their events on the player loop.
    /// </summary>
    public static class Communication
    {
        /// <summary>
        /// True once the launcher sent its first line.
        /// </summary>
        public static bool CommunicationEtablished { get; private set; }

        public static UnityEvent OnInitialization { get; } = new UnityEvent();
        public static UnityEvent OnPlay { get; } = new UnityEvent();
        public static UnityEvent OnPause { get; } = new UnityEvent();
        public static UnityEvent OnStop { get; } = new UnityEvent();
        public static UnityEvent OnQuit { get; } = new UnityEvent();

        private static ConcurrentQueue<string> _lines = new ConcurrentQueue<string>();

        /// <summary>
        /// Starts a new link that reads the launcher's lines from reader until it ends.
        /// </summary>
        public static void Listen(TextReader reader)
        {
            ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
            _lines = lines;
            CommunicationEtablished = false;
            new Thread(() =>
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Enqueue(line);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Raises the events of the lines received since the last call, in their order.
        /// </summary>
        public static void Update()
        {
            while (_lines.TryDequeue(out string line))
            {
                if (!CommunicationEtablished)
                {
                    CommunicationEtablished = true;
                    OnInitialization.Invoke();
                }
                switch (line.Trim())
                {
                    case "play": OnPlay.Invoke(); break;
                    case "pause": OnPause.Invoke(); break;
                    case "stop": OnStop.Invoke(); break;
                    case "quit": OnQuit.Invoke(); break;
                    default: GPv3.OnReceivedParameterValues(JsonConvert.DeserializeObject<Dictionary<string, object>>(line)); break;
                }
            }
        }
    }
}
