// Stand-in for the SteamVR runtime and the SteamVR Unity plugin (namespace Valve.VR): OpenVR.System,
// SteamVR_Events.DeviceConnected, SteamVR_TrackedObject, SteamVR_PlayArea and the tracked-device enums,
// over a simulated table of tracked devices that the host drives with plain static calls:
//   SteamVRHost.SetDevice(index, deviceClass, serialNumber, renderModelName)  fills a slot, not connected yet
//   SteamVRHost.Connect(index) / SteamVRHost.Disconnect(index)                 raise SteamVR_Events.DeviceConnected
//   SteamVRHost.SetPose(index, position, rotation)                             the pose in the play area's space
//   SteamVRHost.Reset()                                                        empties the table and the event's listeners
// A disconnected device keeps its slot and properties, as in the runtime. Index 0 is the headset by convention.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

namespace Valve.VR
{
    public enum ETrackedDeviceClass
    {
        Invalid,
        HMD,
        Controller,
        GenericTracker
    }

    public enum ETrackedDeviceProperty
    {
        Prop_SerialNumber_String,
        Prop_RenderModelName_String
    }

    public enum ETrackedPropertyError
    {
        TrackedProp_Success,
        TrackedProp_InvalidDevice,
        TrackedProp_InvalidOperation
    }

    /// <summary>
    /// The host's side of the simulated runtime: the table of tracked devices.
    /// </summary>
    public static class SteamVRHost
    {
        internal class Device
        {
            public ETrackedDeviceClass DeviceClass;
            public string SerialNumber;
            public string RenderModelName;
            public bool Connected;
            public Vector3 Position;
            public Quaternion Rotation = Quaternion.identity;
        }

        internal static readonly Dictionary<uint, Device> Devices = new Dictionary<uint, Device>();

        public static void SetDevice(uint index, ETrackedDeviceClass deviceClass, string serialNumber, string renderModelName)
        {
            Devices[index] = new Device { DeviceClass = deviceClass, SerialNumber = serialNumber, RenderModelName = renderModelName };
        }

        public static void Connect(uint index)
        {
            Devices[index].Connected = true;
            SteamVR_Events.DeviceConnected.Invoke((int)index, true);
        }

        public static void Disconnect(uint index)
        {
            Devices[index].Connected = false;
            SteamVR_Events.DeviceConnected.Invoke((int)index, false);
        }

        public static void SetPose(uint index, Vector3 position, Quaternion rotation)
        {
            Devices[index].Position = position;
            Devices[index].Rotation = rotation;
        }

        public static void Reset()
        {
            Devices.Clear();
            SteamVR_Events.DeviceConnected.RemoveAllListeners();
        }

        internal static Device Get(uint index)
        {
            Devices.TryGetValue(index, out Device device);
            return device;
        }
    }

    /// <summary>
    /// The runtime's device queries, answered from the host's table.
    /// </summary>
    public class CVRSystem
    {
        public ETrackedDeviceClass GetTrackedDeviceClass(uint unDeviceIndex)
        {
            return SteamVRHost.Get(unDeviceIndex)?.DeviceClass ?? ETrackedDeviceClass.Invalid;
        }

        public bool IsTrackedDeviceConnected(uint unDeviceIndex)
        {
            return SteamVRHost.Get(unDeviceIndex)?.Connected ?? false;
        }

        /// <summary>
        /// Writes the property into pchValue and returns its length with the terminating zero; an
        /// empty slot gives TrackedProp_InvalidDevice and 0.
        /// </summary>
        public uint GetStringTrackedDeviceProperty(uint unDeviceIndex, ETrackedDeviceProperty prop, StringBuilder pchValue, uint unBufferSize, ref ETrackedPropertyError pError)
        {
            SteamVRHost.Device device = SteamVRHost.Get(unDeviceIndex);
            if (device == null)
            {
                pError = ETrackedPropertyError.TrackedProp_InvalidDevice;
                return 0;
            }

            string value = prop == ETrackedDeviceProperty.Prop_SerialNumber_String ? device.SerialNumber : device.RenderModelName;
            pchValue.Clear().Append(value);
            pError = ETrackedPropertyError.TrackedProp_Success;
            return (uint)value.Length + 1;
        }
    }

    public static class OpenVR
    {
        public static CVRSystem System { get; } = new CVRSystem();
    }

    public static class SteamVR_Events
    {
        public class Event<T0, T1> : UnityEvent<T0, T1>
        {
            public void Listen(UnityAction<T0, T1> action)
            {
                AddListener(action);
            }
        }

        /// <summary>
        /// Raised with the device index and whether the device is now connected.
        /// </summary>
        public static readonly Event<int, bool> DeviceConnected = new Event<int, bool>();
    }

    /// <summary>
    /// The tracking space's origin: tracked objects under it are posed in its local space.
    /// </summary>
    public class SteamVR_PlayArea : MonoBehaviour
    {
    }

    /// <summary>
    /// Follows the pose of the device at its index while that device is connected.
    /// </summary>
    public class SteamVR_TrackedObject : MonoBehaviour
    {
        private int _index = -1;

        public void SetDeviceIndex(int index)
        {
            _index = index;
        }

        private void Update()
        {
            SteamVRHost.Device device = _index < 0 ? null : SteamVRHost.Get((uint)_index);
            if (device != null && device.Connected)
            {
                transform.localPosition = device.Position;
                transform.localRotation = device.Rotation;
            }
        }
    }
}
