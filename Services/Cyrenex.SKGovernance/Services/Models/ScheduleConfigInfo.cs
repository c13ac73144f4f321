using System;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SKGovernance.Services.Models
{
    /// <summary>A named governance schedule (how often its jobs run); its table record is AzureDataModels.ScheduleConfigInfoModel.</summary>
    public class ScheduleConfigInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public ScheduleInterval ScheduleInterval { get; set; }
    }
}
