/*
 * Backs the Teams intro dialog and stores its "don't show again" choice as JSON inside the app
 * settings kept by the migration history manager. CanShowTeamsIntroDialog or GetSettings loads the
 * stored settings into Settings. The checkbox changes Settings through DontShowAgain, and Close
 * writes the whole Settings object back before closing. Every storage failure is logged and then
 * swallowed.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Settings;
using Cyrenex.SPMigrator.Services.MigrationHistory;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Dialogs
{
	public class TeamsIntroDialogViewModel : MetroDialogViewModel
	{
		private string title;

		private string message;

		private bool dontShowAgain;

		private AppSettings settings;

		public string Title
		{
			get { return title; }
			set
			{
				title = value;
				NotifyOfPropertyChange(() => Title);
			}
		}

		public string Message
		{
			get { return message; }
			set
			{
				message = value;
				NotifyOfPropertyChange(() => Message);
			}
		}

		public bool DontShowAgain
		{
			get { return dontShowAgain; }
			set
			{
				dontShowAgain = value;
				// The stored flag is the inverse of the checkbox. CanShowTeamsIntroDialog returns
				// it unchanged, so ticking the box stops the dialog from showing. Settings holds the
				// defaults until stored ones are loaded.
				Settings.NotShowTeamsIntro = !value;
				NotifyOfPropertyChange(() => DontShowAgain);
			}
		}

		public AppSettings Settings
		{
			get { return settings; }
			set
			{
				settings = value;
				NotifyOfPropertyChange(() => Settings);
			}
		}

		#region Constructors
		private IMigrationHistoryManager MigrationHistoryManager { get; set; }

		public TeamsIntroDialogViewModel()
		{
			// Defaults are used when no stored settings exist: the unticked box, so the intro shows.
			Settings = new AppSettings { NotShowTeamsIntro = true };
			MigrationHistoryManager = IoC.Get<IMigrationHistoryManager>();
		}
		#endregion Constructors

		/// <summary>
		/// Replaces Settings only when stored settings exist; when none exist, or loading throws,
		/// the defaults from the constructor stay in place.
		/// </summary>
		public async Task GetSettings()
		{
			try
			{
				SKModels.Migration.AppSettings settings = await MigrationHistoryManager.GetAppSettingsAsync(SKModels.SettingKeys.AppSettings);

				if (settings != null)
				{
					this.Settings = JsonConvert.DeserializeObject<AppSettings>(settings.Value);
				}
			}
			catch (Exception ex)
			{
				MigrationHistoryManager.CyrenexBaseConfig.Logger.LogException(ex, "");
			}
		}

		/// <summary>
		/// Saves before closing: if the save throws, the error is logged, base.Close is never
		/// reached and the dialog stays open.
		/// </summary>
		public async void Close()
		{
			try
			{
				await MigrationHistoryManager.UpdateAppSettingsAsync(SKModels.SettingKeys.AppSettings, JsonConvert.SerializeObject(this.Settings));
				base.Close();
			}
			catch (Exception ex)
			{
				MigrationHistoryManager.CyrenexBaseConfig.Logger.LogException(ex, "");
			}
		}

		/// <summary>
		/// Closes without saving, so a changed checkbox is not written to storage.
		/// </summary>
		public void CloseIntroDialog()
		{
			base.Close();
		}

		/// <summary>
		/// Returns true, meaning show the dialog, when nothing is stored or loading fails.
		/// Otherwise it also refreshes Settings, so a later Close saves on top of the stored
		/// values.
		/// </summary>
		public async Task<bool> CanShowTeamsIntroDialog()
		{
			try
			{
				SKModels.Migration.AppSettings settings = await MigrationHistoryManager.GetAppSettingsAsync(SKModels.SettingKeys.AppSettings);

				if (settings != null)
				{
					this.Settings = JsonConvert.DeserializeObject<AppSettings>(settings.Value);
					return this.Settings.NotShowTeamsIntro;
				}
				else
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				MigrationHistoryManager.CyrenexBaseConfig.Logger.LogException(ex, "");
				return true;
			}
		}
	}
}
