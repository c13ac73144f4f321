using System.Collections.Generic;
using System.Linq;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.SharePoint
{
    /// <summary>The web templates of the site's server, which the site copy maps source templates onto.</summary>
    public partial class SPDataProvider
    {
        /// <summary>
        /// The server's web templates in the language lcid, by title. A target offers only the templates
        /// a new site can be made from; a source lists its hidden ones too, since a site being copied may
        /// have been made from one of them.
        /// </summary>
        public List<TemplateInfo> GetTemplateMappings(uint lcid, bool isTarget)
        {
            var server = Web.Server;
            lock (server.SyncRoot)
                return server.WebTemplates.Where(t => t.Lcid == lcid && (!isTarget || !t.IsHidden))
                             .OrderBy(t => t.Title).Select(t => new TemplateInfo { TemplateId = t.Name, Title = t.Title }).ToList();
        }
    }
}
