using System;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>A workflow of a site: a list workflow bound to its list, or a reusable one.</summary>
    public class SKWorkFlow : SKSiteObject
    {
        public Guid ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>The list the workflow runs on; empty for a reusable (site) workflow.</summary>
        public Guid AssociatedListId { get; set; }

        public Guid TaskListId { get; set; }

        public Guid WorkflowHistoryId { get; set; }

        /// <summary>"SharePoint 2010" or "SharePoint 2013" workflow platform.</summary>
        public string PlatformType { get; set; }

        public string Url { get; set; }

        /// <summary>The kind of item a reusable workflow is restricted to ("List", a content type ...).</summary>
        public string RestrictToType { get; set; }

        public bool IsReusable { get; set; }
    }
}
