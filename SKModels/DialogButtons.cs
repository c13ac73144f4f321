namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// The buttons a confirmation dialog offers: Confirmation both Yes and No, Yes or No only that
    /// one; the OK kinds keep both buttons, the Yes button carrying the caller's text.
    /// </summary>
    public enum DialogButtons
    {
        Confirmation,
        Yes,
        No,
        Ok,
        OkCancel,
        OK = Ok,
        OKCancel = OkCancel
    }
}
