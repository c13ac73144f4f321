using System;
using System.Collections.Generic;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.Models.AzureDataModels;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.SKModels.Mapping;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App;
using Xunit;
using DialogColumn = Cyrenex.SPMigrator.WPF.App.Dialogs.PropertiesColumnMapping;
using StoredColumn = Cyrenex.SPMigrator.SKModels.Mapping.PropertiesColumnMapping;

namespace Cyrenex.SPMigrator.Tests.Start
{
    /// <summary>The maps the program declares at its start, as the mapping dialogs and the governance store convert through them.</summary>
    public class AutoMapperBootstrapperTests
    {
        // AutoMapper's static configuration is process-wide: it is declared once, as the program does at its start.
        private static readonly Lazy<bool> Initialized = new Lazy<bool>(() => { AutoMapperBootstrapper.Initialize(); return true; });

        public AutoMapperBootstrapperTests()
        {
            Assert.True(Initialized.Value);
        }

        [Fact]
        public void MappingDialogRowsRoundTripThroughTheSavedRows()
        {
            var rows = new List<DialogColumn> { new DialogColumn { Name = "Title", InternalName = "Title", Type = "Text", IsRequired = true } };

            var saved = rows.MapCollectionTo<DialogColumn, StoredColumn>();
            var back = saved.MapCollectionTo<StoredColumn, DialogColumn>();

            Assert.Equal("Title", saved[0].InternalName);
            Assert.True(back[0].IsRequired);

            // A folder content type is shown as "not an item", and saved back as a folder.
            var vm = new SKContentTypeBase { Id = new SKContentTypeId("0x0120"), Name = "Folder" }.MapTo<VMContentType>();
            Assert.Equal("0x0120", vm.Id);
            Assert.False(vm.IsItem);
        }

        [Fact]
        public void NeverSyncedSiteCollectionSurvivesTheTableRoundTrip()
        {
            var site = new SiteCollection { Id = Guid.NewGuid(), JobId = Guid.NewGuid(), LastSyncDate = DateTime.MinValue };

            var entity = site.MapTo<SiteCollectionEntity>();
            var back = entity.MapTo<SiteCollection>();

            Assert.Equal(site.Id.ToString(), entity.RowKey);
            Assert.Null(entity.LastSyncDate);
            Assert.Equal(DateTime.MinValue, back.LastSyncDate);
            Assert.Equal(site.JobId, back.JobId);
        }
    }
}
