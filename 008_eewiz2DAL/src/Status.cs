/*
 * Counters for one save run: processed, failed, skipped and total items.
 */
namespace eewiz2.DAL
{
    public class Status
    {
        public uint Processed = 0;
        public uint Failed = 0;
        public uint Skipped = 0;
        public uint Total = 0;
    }
}
