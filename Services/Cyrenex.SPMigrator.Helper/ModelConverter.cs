using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Newtonsoft.Json;

namespace Cyrenex.SPMigrator.Helper.Common
{
    /// <summary>
    /// Turns SharePoint models into the tree resources the explorers and the export walk, and copies
    /// models (the migration screens work on a copy of a picked connection, so a run's changes to it
    /// never reach the saved one).
    /// </summary>
    public static class ModelConverter
    {
        /// <summary>A deep copy of source (through its JSON form: public properties); null for null.</summary>
        public static T Clone<T>(T source) where T : class
        {
            if (source == null)
                return null;
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }

        /// <summary>A web becomes a Site node when it is the root web, a Web node otherwise.</summary>
        public static Resource ToResource(SKWeb web)
        {
            if (web == null)
                return null;
            return new Resource
            {
                ID = web.Id,
                Name = web.Title,
                Url = web.Url,
                SiteUrl = web.Url,
                SiteCollectionUrl = web.SiteUrl,
                NodeType = web.IsRootWeb ? SharePointSiteObject.Site : SharePointSiteObject.Web,
                HasUniquePermission = web.HasUniqueRoleAssignments
            };
        }

        /// <summary>A list or library node; its SiteUrl is the web it lives in.</summary>
        public static Resource ToResource(SKListBase list)
        {
            if (list == null)
                return null;
            return new Resource
            {
                ID = list.Id.ToString("d"),
                Name = list.Title,
                Url = list.Url,
                SiteUrl = list.SiteUrl,
                NodeType = list.SPSiteObject,
                HasUniquePermission = list.HasUniqueRoleAssignments
            };
        }

        /// <summary>A list or library node (as above) from the list's own model.</summary>
        public static Resource ToResource(SKListOrLibrary list)
        {
            if (list == null)
                return null;
            return new Resource
            {
                ID = list.Id.ToString("d"),
                Name = list.Title,
                Url = list.Url,
                SiteUrl = list.SiteUrl,
                NodeType = list.SPSiteObject
            };
        }

        /// <summary>A web application node of a farm; its URL is the application's root.</summary>
        public static Resource ToResource(SKWebApplication webApplication)
        {
            if (webApplication == null)
                return null;
            return new Resource(SharePointSiteObject.SPWebApplication)
            {
                ID = webApplication.Id,
                Name = webApplication.Name,
                Url = webApplication.Url,
                SiteUrl = webApplication.Url
            };
        }
    }
}
