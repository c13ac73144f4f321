/*
 * Asynchronous dialog display: a metro dialog, a connection dialog, and modal popups tied to a
 * parent object. The two ShowModalPopup overloads are picked by the argument's static type,
 * MetroDialogViewModel or DialogBase, and return different result types.
 */
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Models;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.MetroDialogManager
{
    public interface IMetroDialogManager
    {
        Task<MetroDialogResult> ShowMetroDialog(MetroDialogViewModel viewModel);
        System.Threading.Tasks.Task<DialogResult> ShowConnectionMetroDialog(MetroDialogViewModel viewModel);
        Task<MetroDialogResult> ShowModalPopup(MetroDialogViewModel viewModel, object parent);
        Task<ModalPopupResult> ShowModalPopup(DialogBase viewModel, object parent);
    }
}
