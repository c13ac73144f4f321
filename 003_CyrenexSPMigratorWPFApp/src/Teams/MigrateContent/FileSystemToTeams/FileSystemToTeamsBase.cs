/*
 * Runs the file-system-to-Teams migration screen. It holds the child view models and the
 * visibility flags the view binds to, records each transferred item in migration history, and
 * keeps the run's report counters and on-screen totals in step. Save events pass through
 * SaveQueuedTransferredItem, which persists through MigrationHistoryManager, folds item statuses
 * into MigrationConfig.Report through the statistics helpers, and then has UpdateUI copy the
 * report totals to the bound Success, Warning and Error properties. Busy messages from the event
 * aggregator, filtered by ViewModelId, drive the busy loader and its text.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsFileSystemExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using Cyrenex.SPMigrator.WPF.App.MigrateContent;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.FileSystemToTeams
{
	public class FileSystemToTeamsBase : MigrationBaseScreen,
		IHandle<BusyMessage>

	{
		private WizardInfoViewModel _wizardInfoViewModel;
		/// <summary>
		/// Backing field for the overridden IsMigrationInProgress; UpdateUI copies report totals
		/// only while it is true.
		/// </summary>
		private bool isMigrationInProgress;

		public WizardInfoViewModel WizardInfoViewModel
		{
			get => _wizardInfoViewModel;
			set { _wizardInfoViewModel = value; NotifyOfPropertyChange(() => WizardInfoViewModel); }
		}

		public override bool IsMigrationInProgress
		{
			get => isMigrationInProgress;
			set { isMigrationInProgress = value; NotifyOfPropertyChange(() => IsMigrationInProgress); }
		}

		private int currentScreenNumber = 1;

		public int CurrentScreenNumber

		{
			get => currentScreenNumber;
			set { currentScreenNumber = value; NotifyOfPropertyChange(() => CurrentScreenNumber); }
		}

		private TeamsFileSystemExplorerViewModel sourceExplorer;

		public TeamsFileSystemExplorerViewModel SourceExplorer
		{
			get => sourceExplorer;

			set
			{
				sourceExplorer = value;
				NotifyOfPropertyChange(() => SourceExplorer);
			}
		}

		private MappingsViewModel mappingsViewModel;

		/// <summary>
		/// Gets or sets map site object view model.
		/// </summary>
		public MappingsViewModel MappingsViewModel
		{
			get => mappingsViewModel;
			set { mappingsViewModel = value; NotifyOfPropertyChange(() => MappingsViewModel); }
		}

		/// <summary>
		/// Each child panel visibility below starts Collapsed.
		/// </summary>
		private System.Windows.Visibility mappingsViewModelVisibility = System.Windows.Visibility.Collapsed;

		public System.Windows.Visibility MappingsViewModelVisibility
		{
			get => mappingsViewModelVisibility;
			set { mappingsViewModelVisibility = value; NotifyOfPropertyChange(() => MappingsViewModelVisibility); }
		}

		private Visibility sourceConnectionControlVisibility = Visibility.Collapsed;

		public Visibility SourceConnectionControlVisibility
		{
			get => sourceConnectionControlVisibility;
			set { sourceConnectionControlVisibility = value; NotifyOfPropertyChange(() => SourceConnectionControlVisibility); }
		}

		private TeamsConnectionsControlViewModel targetConnection;

		public TeamsConnectionsControlViewModel TargetConnection
		{
			get => targetConnection;
			set { targetConnection = value; NotifyOfPropertyChange(() => TargetConnection); }
		}

		private System.Windows.Visibility destinationConnectionVisibility = System.Windows.Visibility.Collapsed;

		public System.Windows.Visibility DestinationConnectionVisibility
		{
			get => destinationConnectionVisibility;
			set { destinationConnectionVisibility = value; NotifyOfPropertyChange(() => DestinationConnectionVisibility); }
		}

		private FileSystemGlobalSettingsViewModel globalSettingsViewModel;

		public FileSystemGlobalSettingsViewModel GlobalSettingsViewModel
		{
			get => globalSettingsViewModel;
			set { globalSettingsViewModel = value; NotifyOfPropertyChange(() => GlobalSettingsViewModel); }
		}

		private System.Windows.Visibility globalSettingsViewModelVisibility = System.Windows.Visibility.Collapsed;

		public System.Windows.Visibility GlobalSettingsViewModelVisibility
		{
			get => globalSettingsViewModelVisibility;
			set { globalSettingsViewModelVisibility = value; NotifyOfPropertyChange(() => GlobalSettingsViewModelVisibility); }
		}

		private FileSystemToTeamsReviewViewModel fileSystemToTeamsReviewViewModel;

		public FileSystemToTeamsReviewViewModel FileSystemToTeamsReviewViewModel
		{
			get => fileSystemToTeamsReviewViewModel;
			set { fileSystemToTeamsReviewViewModel = value; NotifyOfPropertyChange(() => FileSystemToTeamsReviewViewModel); }
		}

		private System.Windows.Visibility reviewViewModelVisibility = System.Windows.Visibility.Collapsed;

		public System.Windows.Visibility ReviewViewModelVisibility
		{
			get => reviewViewModelVisibility;
			set { reviewViewModelVisibility = value; NotifyOfPropertyChange(() => ReviewViewModelVisibility); }
		}

		private string busyMsg;

		/// <summary>
		/// Gets or sets custom display message for busy loader.
		/// </summary>
		public string BusyMsg
		{
			get => busyMsg;
			set { busyMsg = value; NotifyOfPropertyChange(() => BusyMsg); }
		}

		public override string DisplayName
		{
			// Built on every read: the source side is fixed to Constant.MyComputer, and the target
			// falls back to Constant.Target until a team connection with a tenant name is
			// selected. Reading it also sets TabToolTip, so the tooltip matches the last computed
			// name.
			get
			{
				var source = Constant.MyComputer;
				var destination = TargetConnection?.SelectedTeamConnection?.TenantName ?? Constant.Target;

				var displayName = $"{source} - {destination}";

				TabToolTip = displayName;
				return displayName;
			}
		}

		public FileSystemToTeamsBase(ILifetimeScope scope, IConnectionManager connectionManager, IEventAggregator eventAggregator,
			IMetroDialogManager metroDialogManager, IMigrationHistoryManager migrationHistoryManager)
			: base(scope, connectionManager, metroDialogManager, migrationHistoryManager,eventAggregator)
		{
			// Subscribing registers this instance with the aggregator so that Handle(BusyMessage)
			// receives published busy messages.
			EventAggregator.Subscribe(this);
			MigrationModule = MigrationModule.FileSystem_Teams;
		}

		/// <summary>
		/// Persists either one item or a batch, chosen by whether e.Items is null, and then
		/// refreshes the bound counters. Insert only stores items and leaves statistics alone,
		/// while Update and InsertOrUpdate also count outcomes. Any exception is logged and
		/// swallowed, so a failed save doesn't reach the caller, and the finally block still runs
		/// UpdateUI.
		/// </summary>
		protected override async Task SaveQueuedTransferredItem(TransferredItemSaveEventArgs e)
		{
			try

			{
				switch (e.SaveMode)
				{
					case SaveMode.Insert:
						if (e.Items == null)
						{
							// The single item is stamped with the event's report id as its session
							// before saving; the batch path stores the items as they arrive.
							e.Item.SessionId = e.ReportId;
							await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Item);
						}
						else
						{
							await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Items);
						}

						break;
					case SaveMode.Update:
						if (e.Items == null)
						{
							e.Item.SessionId = e.ReportId;
							await MigrationHistoryManager.UpdateTransferredItemDetailsAsync(e.Item, e.Item.ItemId);
							UpdateItemMigrationStatistics(e.Item);
						}
						else
						{
							await MigrationHistoryManager.UpdateTransferredItemDetailsAsync(e.Items);
							// Passing true sends each batch item through
							// UpdateItemMigrationStatistics, so size, cancellation checks and
							// progress count apply per item.
							UpdateStatistics(e.Items, true);
						}

						break;
					case SaveMode.InsertOrUpdate:
						if (e.Items == null)
						{
							await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Item);
							UpdateItemMigrationStatistics(e.Item);
						}
						else
						{
							await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Items);
							UpdateStatistics(e.Items, true);
						}

						break;
				}
			}
			catch (Exception ex)
			{
				MigrationConfig.Logger.LogException(ex);
			}
			finally
			{
				UpdateUI();
			}
		}

		/// <summary>
		/// Folds one item's status into MigrationConfig.Report. Success and Skipped both count as
		/// Success and add the size in megabytes; an item of 5,242,880 bytes adds 5.0.
		/// SuccessNoData counts as Success and adds no size. Warnings and errors raise their
		/// counters and pass the status to CancelIfRequested. Queued and other statuses change no
		/// counter.
		/// </summary>
		private void UpdateItemMigrationStatistics(TransferredItem item)
		{
			switch (item.Status)
			{
				case ItemMigrationStatus.Success:
				case ItemMigrationStatus.Skipped:
					MigrationConfig.Report.Success++;
					MigrationConfig.Report.Size += item.Size / 1024d / 1024d;
					UpdateDataConsumed(item.Size);
					break;

				case ItemMigrationStatus.CompletedWithWarnings:
					MigrationConfig.Report.Warning++;
					CancelIfRequested(ItemMigrationStatus.CompletedWithWarnings);
					break;

				case ItemMigrationStatus.SuccessNoData:
					MigrationConfig.Report.Success++;
					break;

				case ItemMigrationStatus.Error:
					MigrationConfig.Report.Error++;
					CancelIfRequested(ItemMigrationStatus.Error);
					break;

				case ItemMigrationStatus.Queued: break;
				default: break;
			}

			// The progress count rises for an item of any status, except report entries and items
			// whose CanIncrementProgressBar is false.
			if (item.SPObject != SharePointSiteObject.Report && item.CanIncrementProgressBar)
				ListItemsMigrated++;
		}

		/// <summary>
		/// When isUpdate is false, statuses are counted in bulk. That path adds no size, skips the
		/// progress count and does not count Skipped as success.
		/// </summary>
		private void UpdateStatistics(System.Collections.Generic.List<TransferredItem> items, bool isUpdate)
		{
			if (isUpdate)
				foreach (var item in items)
				{
					UpdateItemMigrationStatistics(item);
				}
			else
			{
				int success = items.Count(i => i.Status == ItemMigrationStatus.Success || i.Status == ItemMigrationStatus.SuccessNoData);
				int warning = items.Count(i => i.Status == ItemMigrationStatus.CompletedWithWarnings);
				int error = items.Count(i => i.Status == ItemMigrationStatus.Error);

				MigrationConfig.Report.Success += success;
				MigrationConfig.Report.Warning += warning;
				MigrationConfig.Report.Error += error;
			}
		}

		/// <summary>
		/// Only messages tagged with this screen's ViewModelId change its busy state, so messages
		/// meant for other screens are ignored. A null or empty text falls back to a default
		/// prompt.
		/// </summary>
		public void Handle(BusyMessage message)
		{
			if (message != null && ViewModelId == message.ViewModelId)
			{
				IsBusy = message.IsBusy;
				BusyMsg = string.IsNullOrEmpty(message.Message) ? "Please wait..." : message.Message;
			}
		}

		/// <summary>
		/// Copies report totals to the bound properties only while a migration runs and a report
		/// exists. Export runs show SiteObjectCount, and every other action type shows
		/// ItemsProcessed.
		/// </summary>
		protected void UpdateUI()
		{
			if (IsMigrationInProgress && MigrationConfig.Report != null)
			{
				SiteObjectCount = ActionType == ActionType.Export
					? MigrationConfig.Report.SiteObjectCount
					: MigrationConfig.Report.ItemsProcessed;

				Success = MigrationConfig.Report.Success;
				Warning = MigrationConfig.Report.Warning;
				Error = MigrationConfig.Report.Error;
			}
		}
	}
}
