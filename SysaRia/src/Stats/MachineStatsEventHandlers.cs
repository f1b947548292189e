namespace SysaRia.Stats
{
    /// <summary>
    /// Raised by MachineStats before it walks a client's backup sets.
    /// </summary>
    public delegate void MachineStatsBeginEnumEventHandler(object sender, MachineStatsBeginEnumEventArgs e);

    /// <summary>
    /// Raised by MachineStats after each backup set it walks.
    /// </summary>
    public delegate void MachineStatsEnumProgressEventHandler(object sender, MachineStatsEnumProgressEventArgs e);
}
