/*
 * Dialog that creates a custom governance report module from a title and a description. AddReport
 * builds a report item with a new id and saves it through a graph manager taken from the factory.
 * It then closes the dialog with that item. A failed save is logged, Proceed is never reached and
 * the dialog stays open.
 */
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SKGovernance.Services.Graphs;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    /// <summary>
    /// Adds a custom report module (GovCustomRepo): AddReport stores it through IGraphManager and
    /// closes with Ok and the stored module as data.
    /// </summary>
    public class AddReportDialogViewModel : DialogBase
    {
        private readonly IGovernanceBaseFactory _governanceBaseFactory;
        private string title;
        private string description;

        public AddReportDialogViewModel(IGovernanceBaseFactory governanceBaseFactory)
        {
            _governanceBaseFactory = governanceBaseFactory;
            GovernanceConfig = governanceBaseFactory.GovernanceConfigPackage;
            PopupTitle = "Add report";
        }

        public string Title { get => title; set { title = value; NotifyOfPropertyChange(() => Title); } }
        public string Description { get => description; set { description = value; NotifyOfPropertyChange(() => Description); } }

        /// <summary>
        /// The method is async void, so any exception is handled inside it: none could reach the
        /// caller.
        /// </summary>
        public async void AddReport()
        {
            try
            {
                IsBusy = true;
                // A blank or whitespace title becomes "Custom report". The description is saved as
                // entered, even when null.
                var reportItem = new SKGovernance.Services.Models.ReportItem { ID = Guid.NewGuid(), ReportModule = ReportModule.GovCustomRepo, Title = string.IsNullOrWhiteSpace(Title) ? "Custom report" : Title, Description = Description };
                // The graph manager is disposed as soon as the save completes or fails.
                using (var graphManager = _governanceBaseFactory.GetInstance<IGraphManager>())
                    await graphManager.AddOrUpdateReportItemAsync(reportItem);
                Proceed(reportItem);
            }
            catch (Exception ex)
            {
                GovernanceConfig?.Logger?.LogException(ex);
            }
            finally
            {
                // Runs after success and after a logged failure, so the busy state never stays on.
                IsBusy = false;
            }
        }
    }
}
