namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>
    /// Asks the shell to move to a menu entry, as if it were clicked.
    /// </summary>
    public class MenuMessage
    {
        public MigratorMenu MenuItem { get; set; }
    }
}
