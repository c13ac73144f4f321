namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Answers given in advance to the questions a migration would ask (what to do with existing objects).
    /// </summary>
    public class SilentModeActionBehaviour
    {
        public ItemExistsCopyBehaviour ItemExisitsCopyBehaviour { get; set; }
        public SiteObjectExistsBehaviour SiteObjectExistsBehaviour { get; set; }
    }
}
