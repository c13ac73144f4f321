namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// SharePoint audit event kinds a site collection audit can record.
    /// </summary>
    public enum AuditEventType
    {
        View,
        Edit,
        CheckOutCheckedIn,
        Move,
        Delete,
        Definition,
        CustomEvent,
        Administration,
        Auditing,
        Workflow,
        All
    }
}
