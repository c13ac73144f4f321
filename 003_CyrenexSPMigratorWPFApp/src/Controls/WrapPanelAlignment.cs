/*
 * Two alignment choices: Left (0, the enum default) and Center (1).
 */
namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    public enum WrapPanelAlignment
    {
        Left,
        Center
    }
}
