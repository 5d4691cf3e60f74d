// Stand-in for the Unity engine: Debug (the console), JsonUtility (handed on to Newtonsoft.Json)
// and WWW (reading file URLs).
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Writes log messages to the console.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);

        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);

        /// <summary>
        /// Draws in the editor's scene view only: nothing to do in a player.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None);
        }
    }

    /// <summary>
    /// A download; the stand-in reads file:// URLs, at once.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                if (uri.IsFile)
                {
                    bytes = File.ReadAllBytes(uri.LocalPath);
                }
                else
                {
                    error = "Only file URLs can be read.";
                }
            }
            catch (Exception e) when (e is IOException || e is UriFormatException || e is UnauthorizedAccessException)
            {
                error = e.Message;
            }
        }

        public byte[] bytes { get; } = new byte[0];

        public string text => Encoding.UTF8.GetString(bytes);

        public string error { get; }

        public bool isDone => true;

        public override bool keepWaiting => !isDone;

        public void Dispose()
        {
        }
    }
}
