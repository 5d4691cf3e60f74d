namespace Solvira.PatientManager.Settings
{
    /// <summary>
    /// Units named by the "unit" of parameters and results: the quantity, then the symbol.
    /// </summary>
    public enum Units
    {
        Custom,
        Mass_kg
    }
}
