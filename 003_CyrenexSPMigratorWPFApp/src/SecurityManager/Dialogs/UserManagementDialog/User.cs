/*
 * Holds one SMUser for a list row, along with a check state and a menu-button state. All three
 * properties raise change notifications for binding.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.UserManagementDialog
{
	public class User : Caliburn.Micro.PropertyChangedBase
	{
		bool isChecked;

		public bool IsChecked
		{
			get
			{
				return isChecked;
			}
			set
			{
				isChecked = value;
				// The setters do not compare values, so assigning the same value still raises a
				// change notification.
				NotifyOfPropertyChange(() => IsChecked);
			}
		}

		private SMUser smUser;

		public SMUser SMUser
		{
			get { return smUser; }
			set
			{
				smUser = value;
				NotifyOfPropertyChange(() => this.SMUser);
			}
		}

		private bool isMenuButtonChecked;

		public bool IsMenuButtonChecked
		{
			get
			{
				return isMenuButtonChecked;
			}
			set
			{
				isMenuButtonChecked = value;
				NotifyOfPropertyChange(() => IsMenuButtonChecked);
			}
		}
	}
}
