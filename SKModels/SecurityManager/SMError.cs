namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>
    /// One failure of a Security Manager action, as the error list dialog shows it (a row of its
    /// grid): where it happened and what went wrong.
    /// </summary>
    public class SMError
    {
        /// <summary>The site, list or item the action failed on.</summary>
        public string Url { get; set; }

        public string ErrorMessage { get; set; }
    }
}
