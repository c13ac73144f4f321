using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Helper
{
    /// <summary>Knowledge of SharePoint's own (out-of-the-box) definitions.</summary>
    public static class SharePointHelper
    {
        /// <summary>
        /// The features behind SharePoint's standard list templates. They are hidden, web-scoped
        /// and active on every web, so a list built on one of them needs nothing activated.
        /// </summary>
        private static readonly Dictionary<Guid, string> ListTemplateFeatures = new Dictionary<Guid, string>
        {
            { new Guid("00BFEA71-DE22-43B2-A848-C05709900100"), "CustomList" },
            { new Guid("00BFEA71-E717-4E80-AA17-D0C71B360101"), "DocumentLibrary" },
            { new Guid("00BFEA71-EB8A-40B1-80C7-506BE7590102"), "SurveysList" },
            { new Guid("00BFEA71-2062-426C-90BF-714C59600103"), "LinksList" },
            { new Guid("00BFEA71-D1CE-42DE-9C63-A44004CE0104"), "AnnouncementsList" },
            { new Guid("00BFEA71-7E6D-4186-9BA8-C047AC750105"), "ContactsList" },
            { new Guid("00BFEA71-EC85-4903-972D-EBE475780106"), "EventsList" },
            { new Guid("00BFEA71-A83E-497E-9BA0-7A5C597D0107"), "TasksList" },
            { new Guid("00BFEA71-6A49-43FA-B535-D15C05500108"), "DiscussionsList" },
            { new Guid("00BFEA71-52D4-45B3-B544-B1C71B620109"), "PictureLibrary" },
            { new Guid("00BFEA71-5932-4F9C-AD71-1557E5751100"), "IssuesList" },
            { new Guid("00BFEA71-3A1D-41D3-A0EE-651D11570120"), "GanttTasksList" },
            { new Guid("00BFEA71-C796-4402-9F2F-0EB9A6E71B18"), "WikiPageLibrary" },
            { new Guid("00BFEA71-4EA5-48D4-A4AD-7EA5C011ABE5"), "WebPageLibrary" }
        };

        /// <summary>
        /// The standard feature a list template depends on, or null when the template comes from
        /// another feature (which must then be looked up on the destination).
        /// </summary>
        public static OOBFeature GetListDependencyFeature(Guid templateFeatureId)
        {
            return ListTemplateFeatures.ContainsKey(templateFeatureId)
                ? new OOBFeature { Id = templateFeatureId, IsHidden = true, Scope = FeatureScope.Web }
                : null;
        }
    }
}
