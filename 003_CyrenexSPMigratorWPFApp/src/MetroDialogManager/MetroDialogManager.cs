/*
 * Shows Caliburn.Micro view models as MahApps dialogs inside the application's first MetroWindow
 * and waits for their outcome. Each show method locates the view for the view model and binds the
 * two. It then shows the view either as a metro dialog or as a child window placed in the first
 * Grid under the parent's view, and awaits a task that the view model completes. For
 * MetroDialogViewModel that task comes from its own TaskCompletionSource, so the dialog stays open
 * until Continue, Close, Cancel or CloseDialog runs. The manager then hides or closes the view and
 * reads DialogResult, and DialogConnection where asked, back from the view model.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using MahApps.Metro.SimpleChildWindow.Utils;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.MetroDialogManager
{
    /// <summary>
    /// Metro Dialog Manager
    /// </summary>
    public interface IMetroDialogManager
    {
        /// <summary>
        /// Asynchronously shows a modal metro dialog window.
        /// </summary>
        Task<MetroDialogResult> ShowMetroDialog(MetroDialogViewModel viewModel);

        /// <summary>
        /// Above but will support result with connection. 
        /// Created a separate method to avoid having to change existing methods.
        /// </summary>
        Task<DialogResult> ShowConnectionMetroDialog(MetroDialogViewModel viewModel);

        /// <summary>
        /// shows modal popup.
        /// </summary>
        Task<MetroDialogResult> ShowModalPopup(MetroDialogViewModel viewModel, object parent);

        Task<ModalPopupResult> ShowModalPopup(DialogBase viewModel, object parent);
    } 

    /// <summary>
    /// Pairs the dialog outcome with the view model's DialogConnection, both read after the dialog
    /// has completed.
    /// </summary>
    public class DialogResult
    {
        public MetroDialogResult MetroDialogResult { get; set; }
        public SPMigrator.Helper.Common.Connection Connection { get; set; }
    }

    /// <summary>
    /// basic metro dialog manager
    /// </summary>
    public class MetroDialogManager : IMetroDialogManager
    {        

        public async Task<MetroDialogResult> ShowMetroDialog(MetroDialogViewModel viewModel)
        {
            // ViewLocator resolves the view through Caliburn.Micro's conventions; a null view and
            // a view that is not a BaseMetroDialog both end in the ArgumentException below.
            var view = ViewLocator.LocateForModel(viewModel, null, null) as BaseMetroDialog;

            if (view == null)
            {
                throw new ArgumentException(string.Format("The view linked to the dialog view model {0} should inherit from BaseMetroDialog.", viewModel.GetType()));
            }

            ViewModelBinder.Bind(viewModel, view, null);
            // First() throws InvalidOperationException when no MetroWindow is open; if several are
            // open, the first one in Application.Current.Windows hosts the dialog.
            var mainWindow = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().First();

            await mainWindow.ShowMetroDialogAsync(view);
            // The dialog stays visible until the view model completes its task through Continue,
            // Close, Cancel or CloseDialog, so DialogResult is read only after that completion.
            await viewModel.Task;
            await mainWindow.HideMetroDialogAsync(view);

            return viewModel.DialogResult;
        }

        public async Task<DialogResult> ShowConnectionMetroDialog(MetroDialogViewModel viewModel)
        {

            var view = ViewLocator.LocateForModel(viewModel, null, null) as BaseMetroDialog;

            if (view == null)
            {
                throw new ArgumentException(string.Format("The view linked to the dialog view model {0} should inherit from BaseMetroDialog.", viewModel.GetType()));
            }

            ViewModelBinder.Bind(viewModel, view, null);
            var mainWindow = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().First();

            await mainWindow.ShowMetroDialogAsync(view);
            await viewModel.Task;
            await mainWindow.HideMetroDialogAsync(view);

            // Unlike ShowMetroDialog, this also returns DialogConnection, which is a newly
            // constructed Connection when the user cancelled.
            return new DialogResult { Connection = viewModel.DialogConnection, MetroDialogResult = viewModel.DialogResult };
        }

        public async Task<MetroDialogResult> ShowModalPopup(MetroDialogViewModel viewModel, object parent)
        {
            var view = ViewLocator.LocateForModel(viewModel, null, null);
            // The parent's view is located so that the popup can be hosted in the first Grid found
            // beneath it by TreeHelper.FirstChild.
            var parentView = ViewLocator.LocateForModel(parent, null, null); 

            // the dialog you want to show as modal popup. ie the process status view
            var dialog = view as ChildWindow;
            if (dialog == null)
            {
                throw new ArgumentException(string.Format("The view linked to the dialog view model {0} should inherit from Simple Child Window.", viewModel.GetType()));
            }

            ViewModelBinder.Bind(viewModel, dialog, null);
            var mainWindow = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().First();
            var parentContainer = TreeHelper.FirstChild<Grid>(parentView);

            // The view model's Close is handed over together with the container; the method then
            // waits on the view model's task and closes the child window itself.
            await mainWindow.ShowChildWindowAsync(dialog, parentContainer, viewModel.Close);
            var result = await viewModel.Task;
        
            dialog.Close();

            return viewModel.DialogResult;
        }

        /// <summary>
        /// Same flow for DialogBase view models, which complete through DialogTask and report
        /// PopupResult instead of DialogResult.
        /// </summary>
        public async Task<ModalPopupResult> ShowModalPopup(DialogBase viewModel, object parent)
        {
            var view = ViewLocator.LocateForModel(viewModel, null, null);
            var parentView = ViewLocator.LocateForModel(parent, null, null);

            // the dialog you want to show as modal popup. ie the process status view
            var dialog = view as ChildWindow;
            if (dialog == null)
            {
                throw new ArgumentException(string.Format("The view linked to the dialog view model {0} should inherit from Simple Child Window.", viewModel.GetType()));
            }

            ViewModelBinder.Bind(viewModel, dialog, null);
            var mainWindow = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().First();
            var parentContainer = TreeHelper.FirstChild<Grid>(parentView);

            await mainWindow.ShowChildWindowAsync(dialog, parentContainer, viewModel.Close);
            var result = await viewModel.DialogTask;

            dialog.Close();

            return viewModel.PopupResult;
        }
    }

    /// <summary>
    /// base metro dialog viewmodel
    /// </summary>
    public abstract class MetroDialogViewModel : Screen
    {
        protected Guid ParentId { get; set; }

        public MetroDialogResult DialogResult { get; set; }

        public SPMigrator.Helper.Common.Connection DialogConnection { get; set; }

        /// <summary>
        /// One-shot completion source created per instance: after it completes, awaiting Task
        /// returns at once, so each dialog that is shown needs a new view model.
        /// </summary>
        private readonly TaskCompletionSource<int> taskCompletionSource;

        private List<ItemExistsCopyBehaviour> itemExistsCopyBehaviours; 

        /// <summary>
        /// A List of files exist behaviours.
        /// </summary>>
        public List<ItemExistsCopyBehaviour> ItemExistsCopyBehaviours
        {
            get { return itemExistsCopyBehaviours; }
            set
            {
                itemExistsCopyBehaviours = value;
                NotifyOfPropertyChange(() => ItemExistsCopyBehaviours);
            }
        }


        internal Task<int> Task => taskCompletionSource.Task;

        private bool isBusy;

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public MetroDialogViewModel()
        {
            taskCompletionSource = new TaskCompletionSource<int>();
            // Offers every ItemExistsCopyBehaviour value except RenameNew; the property setter
            // raises change notification for bound views.
            ItemExistsCopyBehaviours = Enum.GetValues(typeof(ItemExistsCopyBehaviour)).Cast<ItemExistsCopyBehaviour>().ToList();
            ItemExistsCopyBehaviours.Remove(ItemExistsCopyBehaviour.RenameNew);
        }

        public virtual void Cancel()
        {
            // Replaces DialogConnection with a new Connection so that a cancelled connection
            // dialog does not hand back an earlier one, then completes the dialog through Close.
            DialogResult = MetroDialogResult.Cancel;
            DialogConnection = new SPMigrator.Helper.Common.Connection();
            this.Close();
        }

        public void Continue()
        {
            try
            {
                // If the task has already completed, SetResult throws InvalidOperationException
                // and the empty catch discards it; DialogResult has by then already been set to
                // Ok.
                DialogResult = MetroDialogResult.Ok;
                taskCompletionSource.SetResult(0);
            }
            catch (Exception ex)
            { }
        }

        public void Close()
        {
            try
            {
                DialogResult = MetroDialogResult.Close;
                // The status check lets Close run after the task has completed without calling
                // SetResult a second time.
                if (taskCompletionSource.Task.Status != System.Threading.Tasks.TaskStatus.RanToCompletion)
                    taskCompletionSource.SetResult(0);
            }
            catch (Exception ex)
            { }
        }

        protected void CloseDialog()
        {
            try
            {
                // Completes the wait without assigning DialogResult, so callers see the value set
                // last, or the enum's default if none was set.
                taskCompletionSource.SetResult(0);
            }
            catch (Exception ex)
            { }
        }
    }
}
