namespace Cyrenex.SKGovernance.Services.Models.AzureDataModels
{
    /// <summary>
    /// An audit record's operation as its log gives it: the raw event text (e.g. "FileAccessed").
    /// It reads as that text, so it maps onto the online report's Operation string. (Not the
    /// SKModels.Governance.AuditOperation enum: a file importing both namespaces aliases this one.)
    /// </summary>
    public class AuditOperation
    {
        public AuditOperation(string operation)
        {
            Operation = operation;
        }

        public string Operation { get; }

        public override string ToString() => Operation;
    }
}
