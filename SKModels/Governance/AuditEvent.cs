namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// A SharePoint audit event kind as offered in the audit settings picker.
    /// </summary>
    public class AuditEvent
    {
        public string Name { get; set; }
        public AuditEventType AuditEventType { get; set; }

        public override string ToString() => Name;
    }
}
