// Stand-in for the native file dialog of the StandaloneFileBrowser package (SFB): the dialog asks for the path on the console.
using System;
using System.IO;

namespace SFB
{
    /// <summary>
    /// A named group of file extensions offered by the dialog.
    /// </summary>
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    /// <summary>
    /// Prints the title and reads the path from standard input; as a real dialog, it returns the
    /// full path. An empty answer, or the end of the input, is a cancel.
    /// </summary>
    public static class StandaloneFileBrowser
    {
        /// <summary>
        /// Returns the chosen path, or an empty array when cancelled.
        /// </summary>
        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            string path = Ask(title);
            return path == "" ? new string[0] : new[] { path };
        }

        /// <summary>
        /// Returns the chosen path, or "" when cancelled.
        /// </summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            return Ask(title);
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            return Ask(title);
        }

        private static string Ask(string title)
        {
            Console.WriteLine(title);
            string path = Console.ReadLine()?.Trim() ?? "";
            return path == "" ? "" : Path.GetFullPath(path);
        }
    }
}
