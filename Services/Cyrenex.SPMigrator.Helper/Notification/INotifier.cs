using Cyrenex.SPMigrator.SKModels.Events;

namespace Cyrenex.SPMigrator.Helper.Notification
{
    /// <summary>
    /// The screen following a run: the run's config (MigrationConfigPackage.Notifier) hands it each
    /// progress message and every failure of an action as a whole, so the screen can show them.
    /// </summary>
    public interface INotifier
    {
        void NotifyProgress(string message);

        void MigrationExceptionCaught(GenericExceptionEventArgs e);
    }
}
