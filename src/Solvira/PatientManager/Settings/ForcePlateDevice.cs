namespace Solvira.PatientManager.Settings
{
    /// <summary>
    /// The force plate model in use: SOLVIRA_PLATES and MOTIONVR_PLATES are the KFORCE plates with
    /// their own settings blocks, KFORCE_PLATES_V3 the smaller third version.
    /// </summary>
    public enum ForcePlateDevice
    {
        SOLVIRA_PLATES,
        KFORCE_PLATES_V3,
        MOTIONVR_PLATES
    }
}
