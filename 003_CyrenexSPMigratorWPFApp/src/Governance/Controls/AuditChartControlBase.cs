using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// Base of the widgets drawn from the audit rows of their period (line, bar and stacked bar):
    /// the period's rows are read through Services SPDataProvider.GetAuditReports on each load and
    /// handed to Draw; a date filter change reloads, View all opens the report's full grid.
    /// </summary>
    public abstract class AuditChartControlBase : ChartControlsBaseScreen
    {
        private readonly ChartControlType chartControlType;
        private List<string> labels = new List<string>();
        private double maxY;

        protected AuditChartControlBase(ChartControlType chartControlType, string title, Guid parentId, IGovernanceBaseFactory governanceBaseFactory, IEventAggregator eventAggregator, List<SMResource> sMResources, ReportModule reportModule, ReportItemType reportItemType, Connection connection, AuditFilter auditFilter)
            : base(parentId, governanceBaseFactory, eventAggregator, sMResources, reportModule, connection)
        {
            this.chartControlType = chartControlType;
            SelectedReportItemType = reportItemType;
            IsLoadedManually = true;
            InitializeDateFilter(auditFilter);
            IsLoadedManually = false;
            NoItemsFoundMsg = "No data available with the specified criteria";
            Title = title;
            Task.Run(LoadAsync);
        }

        /// <summary>The X axis labels (days, or the users, sites, lists or hours counted).</summary>
        public List<string> Labels { get => labels; set { labels = value; NotifyOfPropertyChange(() => Labels); } }

        /// <summary>The power of ten the drawn values were divided by (ChartHelper trims large values).</summary>
        public double MaxY { get => maxY; set { maxY = value; NotifyOfPropertyChange(() => MaxY); } }

        /// <summary>Sets the audit filter's period before the rows are read (the filter as chosen by default).</summary>
        protected virtual void SetPeriod()
        {
        }

        /// <summary>Draws the period's rows: Labels, SeriesCollection, MaxY and HasItems.</summary>
        protected abstract Task Draw(List<AuditReportView> rows);

        private async Task LoadAsync()
        {
            try
            {
                HasItems = IsBusy = true;
                FillAuditFilter();
                SetPeriod();
                await Draw(await GovernanceBaseFactory.GetInstance<ISPDataProvider>().GetAuditReports(SMResources, AuditFilter));
            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void DateFilterChanged()
        {
            if (!IsLoadedManually) RefreshReport();
        }

        public override void RefreshReport()
        {
            if (SMResources?.Count > 0)
                Task.Run(LoadAsync);
        }

        /// <summary>Opens the report's full grid on the parent screen.</summary>
        public void ViewAll()
        {
            PublishViewAllMessage(chartControlType);
        }
    }
}
