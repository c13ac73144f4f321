namespace Cyrenex.SPMigrator.SKModels.Common
{
    /// <summary>The outcome of an operation: whether it succeeded, and why not.</summary>
    public class SKResult
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
