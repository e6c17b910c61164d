using System;
using BradaTro.CS;

namespace Store.Maintenance.Base
{
    /// <summary>
    /// A maintenance task run by the Scheduler on each store database: created by reflection
    /// with the configuration folder (MaintenanceSettings.xml Plugins), called on every pass
    /// (PerformMaintenance) and once a day (PerformDailyMaintenance).
    /// </summary>
    public interface IMaintenance
    {
        /// <summary>
        /// The task's name, for the log.
        /// </summary>
        string Description { get; }

        void PerformMaintenance(MessageType msgType, string dbGuid);

        void PerformDailyMaintenance(MessageType msgType, string dbGuid);
    }
}
