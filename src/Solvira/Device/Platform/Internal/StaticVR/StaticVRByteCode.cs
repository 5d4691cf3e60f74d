namespace Solvira.Device.Platform.Internal.StaticVR
{
    /// <summary>
    /// Command codes of the plate protocol, each sent as a single byte; SET_FREQUENCIES is followed
    /// by two bytes, the low and high frequencies.
    /// </summary>
    public enum StaticVRByteCode : byte
    {
        GET_NAME = 0x01,
        GET_FIRMWAREVERSION = 0x02,
        STOP_DATAFLOW = 0x03,
        START_DATAFLOW = 0x04,
        SET_FREQUENCIES = 0x05,
        SET_HIGH_FREQUENCY = 0x06,
        START_SOLVIRA_PROTOCOL = 0x07
    }
}
