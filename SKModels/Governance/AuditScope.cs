namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// A scope offered in the audit scope picker; Name is the scope itself.
    /// </summary>
    public class AuditScope
    {
        public AuditItemType Name { get; set; }

        public override string ToString() => Name.ToString();
    }
}
