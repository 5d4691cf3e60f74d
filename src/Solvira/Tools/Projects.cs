using Solvira.PatientManager;
using UnityEngine;

namespace Solvira.Tools
{
    /// <summary>
    /// Describes the program being run: where its data is, and the settings of its packages.
    /// </summary>
    public static class Projects
    {
        private static readonly Project _project = new Project();

        public static Project GetProject()
        {
            return _project;
        }
    }

    public class Project
    {
        public BuildData BuildData { get; } = new BuildData();
        public PackageData PackageData { get; } = new PackageData();
    }

    public class BuildData
    {
        /// <summary>
        /// The data folder: params.json, results.json and translations/.
        /// </summary>
        public string AbsoluteSolviraDataPath => System.IO.Path.GetFullPath(FileLoader.SolviraDataFolder);
    }

    /// <summary>
    /// Settings of the device packages. A null plate model gives the model's standard values.
    /// </summary>
    public class PackageData
    {
        public PlateModelSettings staticVR_staticVRSettings;
        public PlateModelSettings staticVR_staticVR_3_Settings;
        public PlateModelSettings staticVR_motionVRSettings;
        public bool tracker_verbose;
    }

    /// <summary>
    /// Size of each plate and space between the two plates, and the per-axis scale of the centre of pressure.
    /// </summary>
    public class PlateModelSettings
    {
        public Vector2 platformSize;
        public Vector2 platformSpace;
        public Vector2 coefficent;
    }
}
