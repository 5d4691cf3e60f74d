/*
 * Builds each log line from its tags, title and message and writes it to the Unity console. The
 * overloads without a flag always log, and the error and exception overloads drop the flag they
 * take.
 */
using System;
using UnityEngine;

namespace Solvira
{
    /// <summary>
    /// Package logs: a title, a message and tags. The bool is the owner's Verbose switch: when it
    /// is false, logs and warnings are not written; errors and exceptions always are.
    /// </summary>
    public static class SolviraPackageDebug
    {
        public static void Log(string title, string message, params string[] tags)
        {
            Log(title, message, true, tags);
        }

        public static void Log(string title, string message, bool verbose, params string[] tags)
        {
            if (verbose)
                Debug.Log(Format(title, message, tags));
        }

        /// <summary>
        /// Since verbose comes before the params array, tags can only be passed after an explicit
        /// verbose value.
        /// </summary>
        public static void LogWarning(string title, string message, bool verbose = true, params string[] tags)
        {
            if (verbose)
                Debug.LogWarning(Format(title, message, tags));
        }

        public static void LogError(string title, string message, params string[] tags)
        {
            Debug.LogError(Format(title, message, tags));
        }

        public static void LogError(string title, string message, bool verbose, params string[] tags)
        {
            LogError(title, message, tags);
        }

        public static void LogException(string title, Exception exception, params string[] tags)
        {
            Debug.LogError(Format(title, exception.Message, tags));
            // Logs the formatted message first, then the exception itself with its stack trace.
            Debug.LogException(exception);
        }

        public static void LogException(string title, Exception exception, bool verbose, params string[] tags)
        {
            LogException(title, exception, tags);
        }

        private static string Format(string title, string message, string[] tags)
        {
            // Tags {"Plate","USB"}, title "Open" and message "failed" give "[Plate][USB] Open :
            // failed". A null or empty message gives "[Plate][USB] Open", and no tags gives no
            // prefix.
            string prefix = tags != null && tags.Length > 0 ? "[" + string.Join("][", tags) + "] " : "";
            return string.IsNullOrEmpty(message) ? prefix + title : prefix + title + " : " + message;
        }
    }
}
