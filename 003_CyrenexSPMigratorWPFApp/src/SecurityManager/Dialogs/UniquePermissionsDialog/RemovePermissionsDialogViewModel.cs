/*
 * Drives a dialog that removes permissions from chosen users and groups across a set of SharePoint
 * resources. The constructor scopes a people picker to the resources' distinct site collections.
 * GetPermissionLevelsAsync then fills the permission list, grouped under header items, and
 * preselects every entry. Execute checks that something is selected, asks for confirmation, and
 * runs the removal through a factory-made security manager, with a report created before the call
 * and updated afterwards. When the checks fail it only sets the error flags the view binds to.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Notifications;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.ToastNotfications;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.SMNotifications;
using Cyrenex.SPMigrator.WPF.App.Controls.MultiSelectComboBoxControl;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Models = Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.UniquePermissionsDialog
{
	public class RemovePermissionsDialogViewModel : SecurityManagerDialogBase
	{
		/// <summary>
		/// Shared by the people picker and both security manager calls, so permission levels and
		/// removals run against the same connection.
		/// </summary>
		private Connection _connection;

		private ObservableCollection<MultiSelectComboBoxItem> skPermissions;

		public ObservableCollection<MultiSelectComboBoxItem> SKPermissions
		{
			get { return skPermissions; }
			set
			{
				skPermissions = value;
				NotifyOfPropertyChange(() => SKPermissions);
			}
		}

		/// <summary>
		/// Starts as a copy of SKPermissions, including header items, so Execute has to filter
		/// headers out before use.
		/// </summary>
		private ObservableCollection<MultiSelectComboBoxItem> selectedSKPermissions;

		public ObservableCollection<MultiSelectComboBoxItem> SelectedSKPermissions
		{
			get { return selectedSKPermissions; }
			set
			{
				selectedSKPermissions = value;
				NotifyOfPropertyChange(() => SelectedSKPermissions);
			}
		}

		private SiteTreeViewModel _siteTreeViewModel;

		private PeoplePicker peoplePicker;

		public PeoplePicker PeoplePicker
		{
			get { return peoplePicker; }
			set
			{
				peoplePicker = value;
				NotifyOfPropertyChange(() => this.PeoplePicker);
			}
		}

		private bool usersErrorMsg;

		public bool UsersErrorMsg
		{
			get { return usersErrorMsg; }
			set
			{
				usersErrorMsg = value;
				NotifyOfPropertyChange(() => UsersErrorMsg);
			}
		}

		private bool permissionsErrorMsg;

		public bool PermissionsErrorMsg
		{
			get { return permissionsErrorMsg; }
			set
			{
				permissionsErrorMsg = value;
				NotifyOfPropertyChange(() => PermissionsErrorMsg);
			}
		}

		private bool isAllPermissionSelected;

		public bool IsAllPermissionSelected
		{
			get { return isAllPermissionSelected; }
			set
			{
				isAllPermissionSelected = value;
				NotifyOfPropertyChange(() => IsAllPermissionSelected);
			}
		}

		/// <summary>
		/// Resources to act on; the constructor calls DistinctBy on this list, so it must not be
		/// null.
		/// </summary>
		List<SMResource> smResources { get; set; }

		public RemovePermissionsDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Connection connection,
			SiteTreeViewModel siteTreeViewModel, List<SMResource> sMResources, bool isListLvl = false)
			: base(eventAggregator, migrationBaseFactory)
		{
			smResources = sMResources;
			_connection = connection;
			PopupTitle = "Remove Permissions";
			IsListLevel = isListLvl;
			// Each site collection URL is passed once: three resources spread over two site
			// collections give a list of two URLs.
			this.PeoplePicker = new PeoplePicker(migrationBaseFactory, connection, smResources.DistinctBy(p => p.SiteCollectionUrl).Select(s => s.SiteCollectionUrl).ToList());
			_siteTreeViewModel = siteTreeViewModel;
			// The dialog opens in all-permissions mode; Execute passes this flag to the removal
			// call and uses it to pick the confirmation text and the warning action type.
			IsAllPermissionSelected = true;

			AllPermissionsInfoTxt = "All directly assigned permissions will be removed for the specified users/groups on the selected " + (IsListLevel ? "lists and its items" : "sites and its contents");
		}

		private string allPermissionsInfoTxt;

		public string AllPermissionsInfoTxt
		{
			get { return allPermissionsInfoTxt; }
			set
			{
				allPermissionsInfoTxt = value;
				NotifyOfPropertyChange(() => AllPermissionsInfoTxt);
			}
		}

		public async Task GetPermissionLevelsAsync()
		{
			try
			{
				MigrationConfig.Logger.LogInfoMessage("GetPermissionLevels: Get PermissionLevels Started");
				IsBusy = true;
				InitializeCancellationToken();
				using (ISecurityManager securityMgr = MigrationBaseFactory.GetInstance<ISecurityManager>())
				{
					var permSets = await securityMgr.GetPermissionsLevelsAsDictionary(_connection, smResources);

					List<MultiSelectComboBoxItem> permissionLevels = new List<MultiSelectComboBoxItem>();

					foreach (var item in permSets)
					{
						// A key whose list is null or empty gets no header, because a null Count
						// compared with > 0 is false.
						if (item.Value?.Count > 0)
						{
							permissionLevels.Add(new MultiSelectComboBoxItem { DataItem = new SMPermissionLevel { Name = item.Key }, ItemType = ComboBoxItemType.Header });
							// Only site-level permission levels are listed; the Id joins name and
							// site URL, so levels with the same name from different sites stay
							// separate items.
							permissionLevels.AddRange(item.Value.
								Where(p => p.SPSiteObject == SharePointSiteObject.Site).OrderBy(s => s.Name).
								Select(p => new MultiSelectComboBoxItem { DataItem = p, Id = p.Name + p.SiteUrl })
								.ToList());
						}
					}
					SKPermissions = new ObservableCollection<MultiSelectComboBoxItem>(permissionLevels);
					// Every item is selected by default, so the Execute check on
					// SelectedSKPermissions passes unless the user clears the selection.
					SelectedSKPermissions = new ObservableCollection<MultiSelectComboBoxItem>(SKPermissions);
				}
			}
			catch (OperationCanceledException oce)
			{
				OperationCancelled();
				NotifyOperationCancelledMsg("Remove Permissions");
				ShowNotification();
				MigrationConfig.Logger.LogException(oce, "");
			}
			catch (Exception ex)
			{
				NotifyError(ex);
				ShowNotification();
				// On any failure other than cancellation, the error is shown and the dialog
				// closes, since it has no permission list to work with.
				Close();
			}
			finally
			{
				// Assigning a space and then the empty string makes the final value differ from
				// the one before it, so the assignment is a real change even when the text was
				// already empty.
				this.PeoplePicker.SearchText = " ";
				this.PeoplePicker.SearchText = string.Empty;
				IsBusy = false;
				MigrationConfig.Logger.LogInfoMessage("GetPermissionLevels: Get PermissionLevels Completed");
			}
		}

		public void DeleteSelectedUser(SMPrincipal principal)
		{
			// Clears the single selection first, then rebuilds SelectedItems as a new collection
			// so the property setter runs with a new instance after the removal.
			this.PeoplePicker.SelectedItem = null;
			this.PeoplePicker.SelectedItems.Remove(principal);
			this.PeoplePicker.SelectedItems = new BindableCollection<SMPrincipal>(this.PeoplePicker.SelectedItems);
		}

		public void EditorKeyUp()
		{
			// A key release with empty search text removes the last chosen principal; with text
			// present, or with nothing selected, it does nothing.
			if (this.PeoplePicker.SelectedItems.Count > 0 && string.IsNullOrEmpty(this.PeoplePicker.SearchText))
				DeleteSelectedUser(this.PeoplePicker.SelectedItems.LastOrDefault());
		}

		/// <summary>
		/// Runs validation, confirmation and removal in that order; the removal starts only after
		/// the user answers Ok.
		/// </summary>
		public async void Execute()
		{
			// A null node collection counts as zero selected nodes, so IsAnyWebSelected gets 0
			// rather than a null reference.
			if (IsAnyWebSelected(_siteTreeViewModel.SelectedResourceNodes?.Count ?? 0, _siteTreeViewModel.IsListLevel) && this.PeoplePicker.SelectedItems.Count > 0 && SelectedSKPermissions.Count > 0)
			{
				PermissionsErrorMsg = UsersErrorMsg = false;
				string cnfrmMsg = IsAllPermissionSelected ? "You are about to remove all permissions for the specified users and groups on selected SharePoint objects and its contents, Are you sure you want to continue?" :
					"You are about to remove the selected permissions for the specified users and groups on selected SharePoint objects, Are you sure you want to continue?";

				var result = await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(SKConstant.Confirm, cnfrmMsg), this);

				if (result == MetroDialogResult.Ok)
				{
					try
					{
                        MigrationConfig.Logger.LogInfoMessage("Execute: Execute Started");
                        IsLoading = true;
						InitializeCancellationToken();

						using (ISecurityManager securityMngr = MigrationBaseFactory.GetInstance<ISecurityManager>())
						{
							await this.CreateReport(SecurityActionType.RemoveUniquePermissions);
							// Header entries and items whose ItemType is 0 are dropped, so only
							// real SMPermissionLevel data items reach the removal call.
							var selectedPermissions = SelectedSKPermissions.Where(s => s.ItemType != 0 && s.ItemType != ComboBoxItemType.Header).Select(s => (SMPermissionLevel)s.DataItem).ToList();
							selectedPermissions.ForEach(p => p.ID = p.ID.GetLastSplitValue(":"));
                            // Subsites are left out of the removal.
                            bool isSuccess = await securityMngr.RemovePermissions(_connection, smResources,
								this.PeoplePicker.SelectedItems.ToList(),
								selectedPermissions,
								IsAllPermissionSelected
								, new SMOptions { CanIncludeSubSites = false });

							int count = await this.GetSMTransferredItemsCount();
							// When the report shows no transferred items, one warning item is
							// added so the user sees that nothing matched instead of an empty
							// report.
							if (count == 0)
							{
								var trItem = SMHelper.CreateSMTransferredItem("Remove Permissions", SharePointSiteObject.Site, new SMResource(), IsAllPermissionSelected ? SecurityActionType.RemoveUniquePermissions : SecurityActionType.RemovePermissions, descriptionStatus: SKModels.ItemMigrationStatus.Warning, errorMessage: "No permissions found for the specified users to remove.");
								MigrationConfig.NotifySMItemTransferred(trItem);
							}

							if (!isSuccess)
                                NotifyError(null, SMNotificationMessages.ErrorRemovePermissions, "Remove Permissions", new OpenSMReportsMessage { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
							else
                                NotifySuccess(SMNotificationMessages.SuccessRemovePermissions, "Remove Permissions", new OpenSMReportsMessage { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
						}
					}
					catch (OperationCanceledException oce)
					{
						// No ShowNotification here, because the finally block shows it for every
						// outcome.
						OperationCancelled();
						NotifyOperationCancelledMsg("Remove Permissions");
						MigrationConfig.Logger.LogException(oce, "");
					}
					catch (Exception Ex)
					{
                        NotifyError(null, "Unable to remove permissions.", "Remove Permissions", new OpenSMReportsMessage { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
						MigrationConfig.Logger.LogException(Ex, "");
					}
					finally
					{
						// Updating the report, notifying and completing the operation run after
						// success, failure and cancellation alike.
						await UpdateReport();
						ShowNotification();
						OperationCompleted();
						Proceed();
                        MigrationConfig.Logger.LogInfoMessage("Execute: Execute Completed");
                    }
                }
			}
			else
			{
				// Only the flags are set; if the sole problem was that no web is selected, both
				// can end up false. When SelectedSKPermissions is null, PermissionsErrorMsg stays
				// false because null == 0 is false.
				UsersErrorMsg = this.PeoplePicker.SelectedItems.Count == 0;
				PermissionsErrorMsg = SelectedSKPermissions?.Count == 0;
			}
		}

		public void CloseDialog()
		{
			Close();
		}
	}
}
