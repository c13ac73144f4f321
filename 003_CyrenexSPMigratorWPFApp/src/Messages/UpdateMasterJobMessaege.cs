/*
 * Message type carrying a single integer master job id.
 */
namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    public class UpdateMasterJobMessaege
    {
        public int MasterjobId { get; set; }
    }
}
