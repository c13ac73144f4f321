/*
 * Distinguishes two item kinds, Database (0, the enum default) and Table (1).
 */
namespace Cyrenex.SPMigrator.WPF.App.Controls.DBServerLogin
{
    public enum ItemType
    {
        Database,
        Table
    }
}
