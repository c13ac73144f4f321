using Newtonsoft.Json;
using Cyrenex.SPMigrator.SKModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Models
{
    /// <summary>
    /// Container class for managing multiple <see cref="DataGridView"/> configurations 
    /// for a specific grid instance (e.g., SharingLinks).
    /// </summary>
    public class SMDataGridViewInfo : IKeyedObject
    {
        /// <summary>
        /// Gets or sets the unique identifier key for this collection.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the list of custom views defined for this grid.
        /// </summary>
        public List<DataGridView> DataGridViews { get; set; }

        /// <summary>
        /// Gets or sets the GUID of the view that should be loaded by default.
        /// </summary>
        public Guid DefaultViewId { get; set; }

        /// <summary>
        /// Performs a deep clone of the current configuration collection.
        /// </summary>
        /// <returns>A new <see cref="SMDataGridViewInfo"/> instance.</returns>
        public SMDataGridViewInfo CloneSMDataGridViewInfo()
        {
            // DataGridViews must be non-null. Each view goes through CloneDataGridView, which
            // keeps ViewId, so DefaultViewId still points at the matching copied view. Key and
            // DefaultViewId are copied as they are.
            return new SMDataGridViewInfo
            {
                Key = Key,
                DataGridViews = DataGridViews.Select(s => s.CloneDataGridView()).ToList(),
                DefaultViewId = DefaultViewId
            };
        }
    }
}
