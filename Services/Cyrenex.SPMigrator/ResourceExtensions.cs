using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator
{
    /// <summary>
    /// SharePoint models as tree resources (see ModelConverter), callable on the model itself from
    /// any code under Cyrenex.SPMigrator.
    /// </summary>
    public static class ResourceExtensions
    {
        public static Resource ToResource(this SKWeb web) => ModelConverter.ToResource(web);

        public static Resource ToResource(this SKListBase list) => ModelConverter.ToResource(list);

        public static Resource ToResource(this SKListOrLibrary list) => ModelConverter.ToResource(list);

        public static Resource ToResource(this SKWebApplication webApplication) => ModelConverter.ToResource(webApplication);
    }
}
