using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Helper.ViewModel
{
    /// <summary>
    /// What a content screen or dialog works on: the source and target connections and the
    /// source and target lists picked in the explorers.
    /// </summary>
    public class ContentMigrationInputPackage
    {
        public Connection SourceConnetion { get; set; }
        public Connection TargetConnection { get; set; }
        public Resource SourceList { get; set; }
        public Resource TargetList { get; set; }
    }
}
