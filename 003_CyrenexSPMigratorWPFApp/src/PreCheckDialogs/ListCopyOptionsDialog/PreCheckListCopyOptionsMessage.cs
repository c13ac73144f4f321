/*
 * Carries a PreCheckConfiguration and its ListCopyOptionsFor from the pre-check dialogs, with
 * ViewModelId inherited from MessageBase.
 */
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.PreMigration;

namespace Cyrenex.SPMigrator.WPF.App.PreCheckDialogs.ListCopyOptionsDialog
{
    public class PreCheckListCopyOptionsMessage : MessageBase
    {
        public ListCopyOptionsFor ListCopyOptionsFor { get; set; }
        public PreCheckConfiguration PreCheckConfiguration { get; set; }
    }
}
