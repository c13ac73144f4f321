using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Controls.SiteColumnExplorer
{
    /// <summary>
    /// Lists the site columns of a connection's web; the selected ones are what the migration
    /// screen copies to the target web.
    /// </summary>
    public class SiteColumnExplorerViewModel : SiteSchemaExplorerBase<SKField>
    {
        public SiteColumnExplorerViewModel(IMigrationBaseFactory migrationBaseFactory, ISPDataProvider spContentManager, IMetroDialogManager dialogManager,
            IEventAggregator eventAggregator, Guid parentViewModelId, ExplorerPosition position)
            : base(migrationBaseFactory, spContentManager, dialogManager, eventAggregator, parentViewModelId, position)
        {
            // The grid binds SiteColumns, which is Items: a newly loaded or searched Items is shown through it.
            PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(Items)) NotifyOfPropertyChange(() => SiteColumns); };
            // Not awaited: it catches its own errors, and the screen watches IsBusy.
            _ = LoadItems();
        }

        public override SharePointSiteObject ObjectType => SharePointSiteObject.SiteColums;

        /// <summary>The site columns, as the grid binds them.</summary>
        public BindableCollection<SKField> SiteColumns => Items;

        protected override List<SKField> ReadItems() => SPContentManager.GetSiteColumns();

        protected override string NameOf(SKField item) => item.Title ?? item.DisplayName ?? item.InternalName;

        protected override string SettingsPage => "mngfield.aspx";
    }
}
