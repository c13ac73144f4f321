/*
 * Holds the state of a migration screen that pairs a source and a target connection with per-tab
 * explorers for sites, content types, site columns, users, groups, permissions, workflows and
 * managed metadata. Picking a connection in either dropdown passes it through
 * ModelConverter.Clone, stores it on this view model and in MigrationConfig, and reloads that
 * side's content. Changing the selected tab reloads both sides. Each explorer setter records a
 * site URL for its side and raises change notices for the Can* flags that depend on it. The
 * in-progress flag and the per-tab readiness check in CanShowTemplateMenu also decide whether the
 * connections may be swapped.
 */
using Autofac;
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.PreMigration;
using Cyrenex.SPMigrator.Slack;
using Cyrenex.SPMigrator.Teams;
using Cyrenex.SPMigrator.Turbo.Models;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase;
using System;
using System.Net.Http;
namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
	public partial class MigrateViewModel : MigrationBaseScreen, IHandle<SKMigrationTemplate>, IHandle, IHandle<CloseDialogMessage>, IHandle<Messages.ExportToExcelMessage>, IHandle<Messages.StartPostCheckMigrationMessage>
	{
		/// <summary>
		/// Changed only through the SourceConnection setter, which ignores null and connections
		/// flagged IsNew.
		/// </summary>
		private Connection sourceConnection;

		private Dialogs.SiteCopyOptionsDialog.SiteCopyOptionsDialogViewModel _siteCopyOptionsDialog;

		private bool isMigrationInProgress = false;

		private Connection targetConnection;

		private ResourceExplorerViewModel sourceExplorer;

		private ResourceExplorerViewModel targetExplorer;

		private Controls.SiteColumnExplorer.SiteColumnExplorerViewModel sourceSiteColumnExplorer;

		private Controls.SiteColumnExplorer.SiteColumnExplorerViewModel targetSiteColumnExplorer;

		private ContentTypeExplorerViewModel sourceContentTypeExplorer;

		private ContentTypeExplorerViewModel targetContentTypeExplorer;

		private Controls.SiteItemExplorerViewModel sourceUserExplorer;

		private Controls.SiteItemExplorerViewModel targetUserExplorer;

		private Controls.SiteItemExplorerViewModel sourceGroupExplorer;

		private Controls.SiteItemExplorerViewModel targetGroupExplorer;

		private Controls.SiteItemExplorerViewModel sourcePermissionExplorer;

		private Controls.WorkflowExplorer.WorkflowExplorerViewModel sourceWorkflowExplorer;

		private Controls.WorkflowExplorer.WorkflowExplorerViewModel targetWorkflowExplorer;

		private Controls.SiteItemExplorerViewModel targetPermissionExplorer;

		private Controls.ManagedMetadataExplorerViewModel sourceManagedMetadataExplorer;

		private Controls.ManagedMetadataExplorerViewModel targetManagedMetadataExplorer;

		/// <summary>
		/// Stores the value after the setter's SP2007 check, so it can be false even when true was
		/// assigned.
		/// </summary>
		private bool canSwapConnections;

		private int selectedTabIndex;

		private bool isturbo;

		private bool _isMetaDataImport;

		private bool _isMetaDataExport;

		private Cyrenex.SPMigrator.WPF.App.Dialogs.WarningActionDialogViewModel _warningActionDialog;

		private bool _isExportMMDDialogOpened = false;

		private PreCheckConfiguration _preCheckConfiguration { get; set; }

		public Connection SourceConnection
		{
			get
			{
				return sourceConnection;
			}
			set
			{
				// A null or IsNew value leaves the stored connection and DisplayName as they were.
				// The SourceConnection notice is still raised, so bound controls reread the
				// unchanged value.
				if (value != null && !value.IsNew)
				{
					sourceConnection = value;
					NotifyOfPropertyChange(() => DisplayName);
				}
				NotifyOfPropertyChange(() => SourceConnection);
			}
		}

		public override bool IsMigrationInProgress
		{
			get
			{
				return isMigrationInProgress;
			}
			set
			{
				isMigrationInProgress = value;
				// Starting a migration forces swapping off. Ending one does not turn it back on;
				// it returns only when CanShowTemplateMenu is next read and sets
				// CanSwapConnections from explorer readiness.
				if (value)
				{
					CanSwapConnections = !value;
				}
				// Every copy and template command depends on this flag, so each one is told to
				// re-query its state.
				NotifyOfPropertyChange(() => IsMigrationInProgress);
				NotifyOfPropertyChange(() => CanCopy);
				NotifyOfPropertyChange(() => CanCopyPre);
				NotifyOfPropertyChange(() => CanShowTemplateMenu);
				NotifyOfPropertyChange(() => CanCopyContentType);
				NotifyOfPropertyChange(() => CanCopySiteColumn);
				NotifyOfPropertyChange(() => CanCopyUsers);
				NotifyOfPropertyChange(() => CanCopyGroups);
				NotifyOfPropertyChange(() => CanCopyManagedMetaData);
			}
		}

		public Connection TargetConnection
		{
			get
			{
				return targetConnection;
			}
			set
			{
				// Unlike SourceConnection, this setter accepts null and raises only the
				// DisplayName notice, not one for TargetConnection.
				targetConnection = value;
				NotifyOfPropertyChange(() => DisplayName);
			}
		}

		public ResourceExplorerViewModel SourceExplorer
		{
			get
			{
				return sourceExplorer;
			}
			set
			{
				sourceExplorer = value;
				// Every source-side explorer setter with a site URL overwrites _sourceSiteUrl, so
				// the field holds the URL of whichever source explorer was assigned last.
				// Assigning null sets it to null.
				_sourceSiteUrl = value?.SiteUrl;
				NotifyOfPropertyChange(() => SourceExplorer);
				NotifyOfPropertyChange(() => CanCopy);
				NotifyOfPropertyChange(() => CanCopyPre);
				NotifyOfPropertyChange(() => CanStartInventory);
			}
		}

		public ResourceExplorerViewModel TargetExplorer
		{
			get
			{
				return targetExplorer;
			}
			set
			{
				targetExplorer = value;
				// Same rule for the destination side: _destSiteUrl follows the most recently
				// assigned target explorer that carries a URL.
				_destSiteUrl = value?.SiteUrl;
				NotifyOfPropertyChange(() => TargetExplorer);
				NotifyOfPropertyChange(() => CanCopy);
				NotifyOfPropertyChange(() => CanCopyPre);
			}
		}

		public Controls.SiteColumnExplorer.SiteColumnExplorerViewModel SourceSiteColumnExplorer
		{
			get
			{
				return sourceSiteColumnExplorer;
			}
			set
			{
				sourceSiteColumnExplorer = value;
				_sourceSiteUrl = value?.SiteUrl;
				NotifyOfPropertyChange(() => SourceSiteColumnExplorer);
				NotifyOfPropertyChange(() => CanCopySiteColumn);
			}
		}

		public Controls.SiteColumnExplorer.SiteColumnExplorerViewModel TargetSiteColumnExplorer
		{
			get
			{
				return targetSiteColumnExplorer;
			}
			set
			{
				targetSiteColumnExplorer = value;
				_destSiteUrl = value?.SiteUrl;
				NotifyOfPropertyChange(() => TargetSiteColumnExplorer);
				NotifyOfPropertyChange(() => CanCopySiteColumn);
			}
		}

		public ContentTypeExplorerViewModel SourceContentTypeExplorer
		{
			get
			{
				return sourceContentTypeExplorer;
			}
			set
			{
				sourceContentTypeExplorer = value;
				// Content type explorers expose their URL through SpManager rather than a SiteUrl
				// property of their own.
				_sourceSiteUrl = value?.SpManager.SiteUrl;
				NotifyOfPropertyChange(() => SourceContentTypeExplorer);
				NotifyOfPropertyChange(() => CanCopyContentType);
			}
		}

		public ContentTypeExplorerViewModel TargetContentTypeExplorer
		{
			get
			{
				return targetContentTypeExplorer;
			}
			set
			{
				targetContentTypeExplorer = value;
				_destSiteUrl = value?.SpManager.SiteUrl;
				NotifyOfPropertyChange(() => TargetContentTypeExplorer);
				NotifyOfPropertyChange(() => CanCopyContentType);
			}
		}

		public Controls.SiteItemExplorerViewModel SourceUserExplorer
		{
			get
			{
				return sourceUserExplorer;
			}
			set
			{
				sourceUserExplorer = value;
				_sourceSiteUrl = value?.SiteUrl;
				NotifyOfPropertyChange(() => SourceUserExplorer);
				NotifyOfPropertyChange(() => CanCopyUsers);
			}
		}

		public Controls.SiteItemExplorerViewModel TargetUserExplorer
		{
			get
			{
				return targetUserExplorer;
			}
			set
			{
				targetUserExplorer = value;
				_destSiteUrl = value?.SiteUrl;
				NotifyOfPropertyChange(() => TargetUserExplorer);
				NotifyOfPropertyChange(() => CanCopyUsers);
			}
		}

		public Controls.SiteItemExplorerViewModel SourceGroupExplorer
		{
			get
			{
				return sourceGroupExplorer;
			}
			set
			{
				sourceGroupExplorer = value;
				_sourceSiteUrl = value?.SiteUrl;
				// Group setters raise no Can* notice. CanCopyGroups is refreshed by
				// SrcGroupExplorerEventReciever and by the IsMigrationInProgress setter.
				NotifyOfPropertyChange(() => SourceGroupExplorer);
			}
		}

		public Controls.SiteItemExplorerViewModel TargetGroupExplorer
		{
			get
			{
				return targetGroupExplorer;
			}
			set
			{
				targetGroupExplorer = value;
				_destSiteUrl = value?.SiteUrl;
				NotifyOfPropertyChange(() => TargetGroupExplorer);
			}
		}

		public Controls.SiteItemExplorerViewModel SourcePermissionExplorer
		{
			get
			{
				return sourcePermissionExplorer;
			}
			set
			{
				sourcePermissionExplorer = value;
				_sourceSiteUrl = value?.SiteUrl;
				NotifyOfPropertyChange(() => SourcePermissionExplorer);
			}
		}

		public Controls.WorkflowExplorer.WorkflowExplorerViewModel SourceWorkflowExplorer
		{
			get
			{
				return sourceWorkflowExplorer;
			}
			set
			{
				// Workflow explorer setters leave both site URL fields untouched.
				sourceWorkflowExplorer = value;
				NotifyOfPropertyChange(() => SourceWorkflowExplorer);
				NotifyOfPropertyChange(() => CanCopyWorkflow);
			}
		}

		public Controls.WorkflowExplorer.WorkflowExplorerViewModel TargetWorkflowExplorer
		{
			get
			{
				return targetWorkflowExplorer;
			}
			set
			{
				targetWorkflowExplorer = value;
				NotifyOfPropertyChange(() => TargetWorkflowExplorer);
				NotifyOfPropertyChange(() => CanCopyWorkflow);
			}
		}

		public Controls.SiteItemExplorerViewModel TargetPermissionExplorer
		{
			get
			{
				return targetPermissionExplorer;
			}
			set
			{
				targetPermissionExplorer = value;
				_destSiteUrl = value?.SiteUrl;
				NotifyOfPropertyChange(() => TargetPermissionExplorer);
			}
		}

		public Controls.ManagedMetadataExplorerViewModel SourceManagedMetadataExplorer
		{
			get
			{
				return sourceManagedMetadataExplorer;
			}
			set
			{
				sourceManagedMetadataExplorer = value;
				_sourceSiteUrl = value?.SiteUrl;
				NotifyOfPropertyChange(() => SourceManagedMetadataExplorer);
				NotifyOfPropertyChange(() => CanCopyManagedMetaData);
			}
		}

		public Controls.ManagedMetadataExplorerViewModel TargetManagedMetadataExplorer
		{
			get
			{
				return targetManagedMetadataExplorer;
			}
			set
			{
				targetManagedMetadataExplorer = value;
				_destSiteUrl = value?.SiteUrl;
				NotifyOfPropertyChange(() => TargetManagedMetadataExplorer);
				NotifyOfPropertyChange(() => CanCopyManagedMetaData);
				NotifyOfPropertyChange(() => CanImportManagedMetaData);
			}
		}

		public override string DisplayName
		{
			get
			{
				// Missing connections fall back to Constant.Source or Constant.Target. For
				// example, a source site named HR with no target gives "HR - " followed by
				// Constant.Target.
				string sourceTabName = SourceConnection?.SiteName ?? Constant.Source;
				string targetTabName = TargetConnection?.SiteName ?? Constant.Target;
				string tabName = sourceTabName + " - " + targetTabName;
				// Reading DisplayName also rewrites TabToolTip, so every DisplayName notice
				// refreshes the tooltip too.
				TabToolTip = SKConstant.SiteObjectstMigration + "\r\n" + tabName;
				return tabName;
			}
		}

		public bool CanSwapConnections
		{
			get
			{
				return canSwapConnections;
			}
			set
			{
				// The result is true only when true is requested and the source dropdown is absent
				// or its connection is not SP2007. For example, assigning true while the source is
				// SP2007 stores false.
				canSwapConnections = value && (SourceConnectionExplorer == null || SourceConnectionExplorer.Connection.SPVersion != SharePointVersion.SP2007);
				NotifyOfPropertyChange(() => CanSwapConnections);
			}
		}

		public bool CanShowTemplateMenu
		{
			get
			{
				// Returns false while migrating. Tabs 0 to 7 each map to one source/target
				// explorer pair. The menu is enabled only when both explorers exist, neither is
				// busy and neither has errors. Reading this getter also sets CanSwapConnections to
				// that pair's readiness, so bindings that read it keep swapping in sync.
				if (IsMigrationInProgress)
				{
					return false;
				}
				switch (SelectedTabIndex)
				{
				case 0:
				{
					// For example, if the target explorer is still busy, bothExplorersReady is
					// false: swapping is disabled and the menu stays off even without errors.
					bool bothExplorersReady = SourceExplorer != null && TargetExplorer != null && !SourceExplorer.IsBusy && !TargetExplorer.IsBusy;
					CanSwapConnections = bothExplorersReady;
					if (bothExplorersReady && !SourceExplorer.HasErrors)
					{
						return !TargetExplorer.HasErrors;
					}
					return false;
				}
				case 1:
				{
					bool bothExplorersReady = SourceContentTypeExplorer != null && TargetContentTypeExplorer != null && !SourceContentTypeExplorer.IsBusy && !TargetContentTypeExplorer.IsBusy;
					CanSwapConnections = bothExplorersReady;
					if (bothExplorersReady && !SourceContentTypeExplorer.HasErrors)
					{
						return !TargetContentTypeExplorer.HasErrors;
					}
					return false;
				}
				case 2:
				{
					bool bothExplorersReady = SourceSiteColumnExplorer != null && TargetSiteColumnExplorer != null && !SourceSiteColumnExplorer.IsBusy && !TargetSiteColumnExplorer.IsBusy;
					CanSwapConnections = bothExplorersReady;
					if (bothExplorersReady && !SourceSiteColumnExplorer.HasErrors)
					{
						return !TargetSiteColumnExplorer.HasErrors;
					}
					return false;
				}
				case 3:
				{
					bool bothExplorersReady = SourceUserExplorer != null && TargetUserExplorer != null && !SourceUserExplorer.IsBusy && !TargetUserExplorer.IsBusy;
					CanSwapConnections = bothExplorersReady;
					if (bothExplorersReady && !SourceUserExplorer.HasErrors)
					{
						return !TargetUserExplorer.HasErrors;
					}
					return false;
				}
				case 4:
				{
					// The groups tab is the one case that does not update CanSwapConnections, so
					// the swap state from the previously read tab stays in place.
					bool bothExplorersReady = SourceGroupExplorer != null && TargetGroupExplorer != null && !SourceGroupExplorer.IsBusy && !TargetGroupExplorer.IsBusy;
					if (bothExplorersReady && !SourceGroupExplorer.HasErrors)
					{
						return !TargetGroupExplorer.HasErrors;
					}
					return false;
				}
				case 5:
				{
					bool bothExplorersReady = SourcePermissionExplorer != null && TargetPermissionExplorer != null && !SourcePermissionExplorer.IsBusy && !TargetPermissionExplorer.IsBusy;
					CanSwapConnections = bothExplorersReady;
					if (bothExplorersReady && !SourcePermissionExplorer.HasErrors)
					{
						return !TargetPermissionExplorer.HasErrors;
					}
					return false;
				}
				case 6:
				{
					bool bothExplorersReady = SourceWorkflowExplorer != null && TargetWorkflowExplorer != null && !SourceWorkflowExplorer.IsBusy && !TargetWorkflowExplorer.IsBusy;
					CanSwapConnections = bothExplorersReady;
					if (bothExplorersReady && !SourceWorkflowExplorer.HasErrors)
					{
						return !TargetWorkflowExplorer.HasErrors;
					}
					return false;
				}
				case 7:
				{
					bool bothExplorersReady = SourceManagedMetadataExplorer != null && TargetManagedMetadataExplorer != null && !SourceManagedMetadataExplorer.IsBusy && !TargetManagedMetadataExplorer.IsBusy;
					CanSwapConnections = bothExplorersReady;
					if (bothExplorersReady && !SourceManagedMetadataExplorer.HasErrors)
					{
						return !TargetManagedMetadataExplorer.HasErrors;
					}
					return false;
				}
				// Any index outside 0 to 7 disables the menu and leaves the swap state as it was.
				default:
					return false;
				}
			}
		}

		public int SelectedTabIndex
		{
			get
			{
				return selectedTabIndex;
			}
			set
			{
				// Both sides are reloaded on every assignment, even if the same index is assigned
				// again.
				selectedTabIndex = value;
				NotifyOfPropertyChange(() => SelectedTabIndex);
				LoadSourceContent();
				LoadDestinationContent();
			}
		}

		private string _sourceSiteUrl { get; set; }

		private string _destSiteUrl { get; set; }

		public bool IsTurbo
		{
			get
			{
				return isturbo;
			}
			set
			{
				isturbo = value;
				// The flag is mirrored into MigrationConfig only when one exists; otherwise it is
				// kept here alone.
				if (MigrationConfig != null)
				{
					MigrationConfig.IsTurbo = value;
				}
				NotifyOfPropertyChange(() => IsTurbo);
			}
		}

		private TaxonomyImportOptions _taxonomyImportOptions { get; set; }

		public MigrateViewModel(ILifetimeScope scope, IConnectionManager connectionsManager, ITemporaryConnectionManager temporaryConnectionManager, IMetroDialogManager dialogManager, IMigrationHistoryManager historyManager, IEventAggregator eventAggregator, IResourceExplorerBase resourceExplorerBase)
			: base(scope, connectionsManager, temporaryConnectionManager, dialogManager, historyManager, eventAggregator, resourceExplorerBase)
		{
			// Subscribing lets the IHandle implementations declared on this class receive messages
			// from the aggregator.
			EventAggregator.Subscribe(this);
			// The chained assignment sets both this view model's module and the config's module to
			// Migration.
			MigrationConfig.MigrationModule = MigrationModule = MigrationModule.Migration;
			SourceConnectionExplorer = new Controls.ConnectionDropdown.ConnectionDropdownViewModel(connectionsManager, ConnectionLocator.Source, EventAggregator, ViewModelId);
			// The two dropdowns are built with opposite ConnectionLocator values. Their
			// ConnectionSelected events drive all connection changes on this screen, and
			// ReleaseResources unhooks them.
			SourceConnectionExplorer.ConnectionSelected += SourceConnectionSelected;
			TargetConnectionExplorer = new Controls.ConnectionDropdown.ConnectionDropdownViewModel(connectionsManager, ConnectionLocator.Target, EventAggregator, ViewModelId);
			TargetConnectionExplorer.ConnectionSelected += TargetConnectionSelected;
		}

		private void TargetConnectionSelected(object sender, EventArgs e)
		{
			// Selections are ignored while a migration runs or when the dropdown holds no
			// connection. In that early return, PeopleOrGroupMappings is also left as it was.
			if (MigrationStatus == MigrationStatus.InProgress || TargetConnectionExplorer.Connection == null)
			{
				return;
			}
			// An SP2007 target is refused. Every target explorer except the workflow one is
			// cleared, the target connection and dropdown are reset, and a conflict dialog is
			// shown.
			if (TargetConnectionExplorer.Connection?.SPVersion == SharePointVersion.SP2007)
			{
				TargetExplorer = null;
				TargetContentTypeExplorer = null;
				TargetPermissionExplorer = null;
				// This chained assignment clears the user explorer and then the group explorer
				// with the same null.
				Controls.SiteItemExplorerViewModel targetGroupExplorer = (TargetUserExplorer = null);
				TargetGroupExplorer = targetGroupExplorer;
				TargetManagedMetadataExplorer = null;
				TargetSiteColumnExplorer = null;
				TargetConnection = null;
				TargetConnectionExplorer.ClearConnection();
				ShowTarget2007ConflictDialog();
			}
			else
			{
				// TargetConnection and MigrationConfig.DestinationConnection are both set before
				// LoadDestinationContent runs.
				TargetConnection = ModelConverter.Clone(TargetConnectionExplorer.Connection);
				ResetConnectionFormDigest();
				RequestForByPassFormDigest();
				MigrationConfig.DestinationConnection = TargetConnection;
				LoadDestinationContent();
				NotifyOfPropertyChange(() => CanShowTemplateMenu);
			}
			// Mappings are cleared after both an accepted and a refused target selection.
			PeopleOrGroupMappings = null;
		}

		private void SourceConnectionSelected(object sender, EventArgs e)
		{
			// Source selections have no SP2007 check, and mappings are cleared only when the
			// selection is accepted.
			if (MigrationStatus != MigrationStatus.InProgress && SourceConnectionExplorer.Connection != null)
			{
				SourceConnection = ModelConverter.Clone(SourceConnectionExplorer.Connection);
				ResetConnectionFormDigest();
				RequestForByPassFormDigest();
				MigrationConfig.SourceConnection = SourceConnection;
				LoadSourceContent();
				PeopleOrGroupMappings = null;
				NotifyOfPropertyChange(() => CanShowTemplateMenu);
			}
		}

		/// <summary>
		/// This and the following receivers handle explorer PropertyChanged events. Each re-raises
		/// CanShowTemplateMenu and its own copy flag, so any property change on that explorer, such
		/// as IsBusy, re-evaluates the buttons.
		/// </summary>
		private void SrcPermissionExplorerReciever(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			NotifyOfPropertyChange(() => CanShowTemplateMenu);
			NotifyOfPropertyChange(() => CanCopyPermissions);
		}

		private void SrcGroupExplorerEventReciever(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			NotifyOfPropertyChange(() => CanShowTemplateMenu);
			NotifyOfPropertyChange(() => CanCopyGroups);
		}

		private void SrcUserExplorerEventReciever(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			NotifyOfPropertyChange(() => CanShowTemplateMenu);
			NotifyOfPropertyChange(() => CanCopyUsers);
		}

		private void SrcSiteColumnExplorerEventReciever(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			NotifyOfPropertyChange(() => CanShowTemplateMenu);
			NotifyOfPropertyChange(() => CanCopySiteColumn);
		}

		private void SrcContentTypeExplorerEventReciever(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			NotifyOfPropertyChange(() => CanShowTemplateMenu);
			NotifyOfPropertyChange(() => CanCopyContentType);
		}

		/// <summary>
		/// The site explorer receiver also refreshes CanCopyPre and CanStartInventory, which depend
		/// on SourceExplorer.
		/// </summary>
		private void ResourceExplorerEventReciever(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			NotifyOfPropertyChange(() => CanShowTemplateMenu);
			NotifyOfPropertyChange(() => CanCopy);
			NotifyOfPropertyChange(() => CanCopyPre);
			NotifyOfPropertyChange(() => CanStartInventory);
		}

		protected override void ReleaseResources()
		{
			// Handlers are removed first so a late selection cannot reload content after teardown
			// begins.
			if (SourceConnectionExplorer != null)
			{
				SourceConnectionExplorer.ConnectionSelected -= SourceConnectionSelected;
			}
			if (TargetConnectionExplorer != null)
			{
				TargetConnectionExplorer.ConnectionSelected -= TargetConnectionSelected;
			}
			// Explorers are cleared through their setters, so their change notices fire. Because
			// the managed metadata setters run last with null, both site URL fields end as null.
			SourceExplorer = null;
			TargetExplorer = null;
			SourceContentTypeExplorer = null;
			TargetContentTypeExplorer = null;
			SourceSiteColumnExplorer = null;
			TargetSiteColumnExplorer = null;
			// The locals only carry the chained null assignments; each of these lines clears a
			// source/target pair of explorers.
			Controls.SiteItemExplorerViewModel targetGroupExplorer = (TargetUserExplorer = null);
			Controls.SiteItemExplorerViewModel sourceUserExplorer = (SourceUserExplorer = targetGroupExplorer);
			targetGroupExplorer = (SourceGroupExplorer = (TargetGroupExplorer = null));
			targetGroupExplorer = (SourcePermissionExplorer = (TargetPermissionExplorer = null));
			SourceWorkflowExplorer = (TargetWorkflowExplorer = null);
			SourceManagedMetadataExplorer = (TargetManagedMetadataExplorer = null);
			// Base cleanup runs after this class's explorers and handlers are released.
			base.ReleaseResources();
		}
	}
}
