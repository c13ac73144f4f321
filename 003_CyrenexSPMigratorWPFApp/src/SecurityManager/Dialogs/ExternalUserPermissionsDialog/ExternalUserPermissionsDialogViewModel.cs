/*
 * Dialog view model that reuses the QA permission check view model for external user permissions.
 * The constructor passes the factory and event aggregator to SecurityManagerDialogBase. It then
 * builds the inner QA view model from the connection, parent id, site tree and list-level flag,
 * passing itself and a true flag as well. Last, it runs the popup measurement step. The inner view
 * model is exposed through a notifying property.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using System;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.ExternalUserPermissionsDialog
{
    public class ExternalUserPermissionsDialogViewModel : SecurityManagerDialogBase
    {
        #region Constructor
        public ExternalUserPermissionsDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Connection connection,
            Guid parentVMId, SiteTreeViewModel siteTreeViewModel, bool isListLvl = false) : base(eventAggregator, migrationBaseFactory)
        {
            // The factory and aggregator are read from the base's MigrationBaseFactory and
            // EventAggregator properties, not from the constructor parameters.
            QACheckPermissionDialogView = new QACheckPermissionDialog.QACheckPermissionDialogViewModel(MigrationBaseFactory, EventAggregator, connection,
                parentVMId, siteTreeViewModel, isListLvl, this, true);
            FetchResolutionsAndSetPopupMeasuremnets();
        }
        #endregion
        #region Properties

        private QACheckPermissionDialog.QACheckPermissionDialogViewModel qACheckPermissionDialogView;

        public QACheckPermissionDialog.QACheckPermissionDialogViewModel QACheckPermissionDialogView
        {
            get { return qACheckPermissionDialogView; }
            // Raising the change notification lets a view bound to this property pick up a
            // replaced inner view model.
            set
            {
                qACheckPermissionDialogView = value;
                NotifyOfPropertyChange(() => QACheckPermissionDialogView);
            }
        }
        #endregion
    }
}
