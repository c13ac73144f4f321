using System;

namespace Cyrenex.SPMigrator.Services
{
    /// <summary>
    /// This machine's id: a scheduled job runs only on the machine whose id it stores (the machine's
    /// name, as the jobs made from the governance screens store it).
    /// </summary>
    public static class DeviceHelper
    {
        public static string MachineId { get; private set; }

        public static string GetMachineId()
        {
            return MachineId = Environment.MachineName;
        }
    }
}
