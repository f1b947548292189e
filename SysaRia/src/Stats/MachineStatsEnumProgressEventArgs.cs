/*
 * Event data holding one settable count, ItemsCompleted, taken from the constructor and changeable
 * afterward.
 */
namespace SysaRia.Stats
{
    public class MachineStatsEnumProgressEventArgs : System.EventArgs
    {
        public int ItemsCompleted { get; set; }

        public MachineStatsEnumProgressEventArgs(int itemsCompleted)
        {
            ItemsCompleted = itemsCompleted;
        }
    }
}
