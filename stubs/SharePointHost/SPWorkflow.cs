// Stand-in for a workflow association of a SharePoint web: a list workflow bound to its list
// (with its task and history lists), or a reusable workflow of the web.
using System;

namespace SharePointHost
{
    public class SPWorkflow
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>The list the workflow runs on; empty for a reusable workflow.</summary>
        public Guid AssociatedListId { get; set; }
        public Guid TaskListId { get; set; }
        public Guid HistoryListId { get; set; }
        /// <summary>"SharePoint 2010" or "SharePoint 2013".</summary>
        public string PlatformType { get; set; } = "SharePoint 2013";
        /// <summary>What a reusable workflow is restricted to ("List", a content type name ...).</summary>
        public string RestrictToType { get; set; }
        public bool IsReusable => AssociatedListId == Guid.Empty;
    }
}
