namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Which items of a cloud account an explorer shows: Box (All, Owned, Shared), Dropbox
    /// (AllFiles, Shared) and Google Drive (OwnedByMe, SharedDrive).
    /// </summary>
    public enum CloudView
    {
        All,
        Owned,
        Shared,
        AllFiles,
        OwnedByMe,
        SharedDrive
    }
}
