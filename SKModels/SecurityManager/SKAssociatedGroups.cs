namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>A site's default groups; each Is*GroupExists says whether that group is to be used as it is or created.</summary>
    public class SKAssociatedGroups
    {
        public SMGroup AssociatedOwnerGroup { get; set; }
        public SMGroup AssociatedMemberGroup { get; set; }
        public SMGroup AssociatedVisitorGroup { get; set; }
        public bool IsOwnerGroupExists { get; set; }
        public bool IsMemberGroupExists { get; set; }
        public bool IsVisitorGroupExists { get; set; }
    }
}
