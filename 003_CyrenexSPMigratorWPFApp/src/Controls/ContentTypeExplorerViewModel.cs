using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// Lists the site content types of a connection's web (each with the columns its field links
    /// name); the selected ones are what the migration screen copies to the target web.
    /// </summary>
    public class ContentTypeExplorerViewModel : SiteSchemaExplorerBase<SKContentTypeBase>
    {
        public ContentTypeExplorerViewModel(IMigrationBaseFactory migrationBaseFactory, ISPDataProvider spContentManager, IMetroDialogManager dialogManager,
            IEventAggregator eventAggregator, Guid parentViewModelId, ExplorerPosition position)
            : base(migrationBaseFactory, spContentManager, dialogManager, eventAggregator, parentViewModelId, position)
        {
            // The grid binds ContentTypes, which is Items: a newly loaded or searched Items is shown through it.
            PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(Items)) NotifyOfPropertyChange(() => ContentTypes); };
            // Not awaited: it catches its own errors, and the screen watches IsBusy.
            _ = LoadItems();
        }

        /// <summary>The connection's data provider (its SiteUrl is the site the explorer reads).</summary>
        public ISPDataProvider SpManager => SPContentManager;

        public override SharePointSiteObject ObjectType => SharePointSiteObject.ContentTypes;

        /// <summary>The content types, as the grid binds them.</summary>
        public BindableCollection<SKContentTypeBase> ContentTypes => Items;

        protected override List<SKContentTypeBase> ReadItems() => SPContentManager.GetContentTypes();

        protected override string NameOf(SKContentTypeBase item) => item.Name;

        protected override string SettingsPage => "mngctype.aspx";

    }
}
