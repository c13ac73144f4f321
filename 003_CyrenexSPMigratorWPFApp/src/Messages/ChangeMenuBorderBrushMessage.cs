namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>
    /// Asks the shell to highlight a menu entry without opening it.
    /// </summary>
    public class ChangeMenuBorderBrushMessage
    {
        public MigratorMenu MenuItem { get; set; }
    }
}
