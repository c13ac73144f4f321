namespace Cyrenex.SPMigrator.Helper.ConfigPackage
{
    /// <summary>
    /// A SharePoint request digest a run keeps for a site (GovernanceConfigPackage.FormDigestInfo);
    /// each scheduler batch starts with an empty set.
    /// </summary>
    public class CyrenexFormDigestInfo
    {
    }
}
