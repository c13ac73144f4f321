namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>
    /// The licence check's verdict: expired, over its data limit, or (both false) valid again.
    /// </summary>
    public class LicenseExpiredMessage
    {
        public bool IsExpired { get; set; }

        public bool IsLimitExceeded { get; set; }
    }
}
