using System;
using Solvira.Device.Platform.Internal.StaticVR;

namespace Solvira.PatientManager.Settings
{
    /// <summary>
    /// Settings of the devices, read from devices.settings (or --deviceSettings) by FileLoader and
    /// saved back through FileLoader.SaveDeviceSettings. The file is read with every member
    /// required, so nested objects are public fields and none is left null.
    /// </summary>
    [Serializable]
    public class DeviceSettings
    {
        /// <summary>
        /// Tare baselines of the KFORCE plates: each sensor's raw reading with the plate empty.
        /// </summary>
        [Serializable]
        public class KFORCESettings
        {
            public TickInformation leftBaseline = new TickInformation(300, 300, 300, 300);
            public TickInformation rightBaseline = new TickInformation(300, 300, 300, 300);
        }

        public static DeviceSettings Singleton { get; set; }

        public ForcePlateDevice forcePlateDevice = ForcePlateDevice.SOLVIRA_PLATES;
        public bool staticVRDetected;
        public KFORCESettings KFORCE = new KFORCESettings();

        /// <summary>
        /// The configured plate model; SOLVIRA_PLATES when no settings are loaded.
        /// </summary>
        public static ForcePlateDevice GetForcePlateDevice()
        {
            return Singleton?.forcePlateDevice ?? ForcePlateDevice.SOLVIRA_PLATES;
        }

        public static void SetLeftBaseLine(TickInformation baseline)
        {
            if (Singleton != null)
            {
                Singleton.KFORCE.leftBaseline = baseline;
                FileLoader.SaveDeviceSettings();
            }
        }

        public static void SetRightBaseLine(TickInformation baseline)
        {
            if (Singleton != null)
            {
                Singleton.KFORCE.rightBaseline = baseline;
                FileLoader.SaveDeviceSettings();
            }
        }

        /// <summary>
        /// Records, once, that force plates were seen on this computer.
        /// </summary>
        public static void StaticVRDetected()
        {
            if (Singleton != null && Singleton.staticVRDetected == false)
            {
                Singleton.staticVRDetected = true;
                FileLoader.SaveDeviceSettings();
            }
        }
    }
}
