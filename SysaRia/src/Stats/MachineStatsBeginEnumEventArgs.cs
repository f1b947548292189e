/*
 * Event data holding one settable count, TotalItems, filled from the constructor argument.
 */
namespace SysaRia.Stats
{
    public class MachineStatsBeginEnumEventArgs : System.EventArgs
    {
        public int TotalItems { get; set; }

        public MachineStatsBeginEnumEventArgs(int totalItems)
        {
            TotalItems = totalItems;
        }
    }
}
