using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Reports
{
    /// <summary>
    /// Resource types
    /// </summary>
    public enum ResourseFilterType
    {
        /// <summary>
        /// Sites
        /// </summary>
        [System.ComponentModel.Description("Sites")]
        Sites,

        /// <summary>
        /// List/Libraries
        /// </summary>
        [System.ComponentModel.Description("List/Libraries")]
        Libraries
    }
}
