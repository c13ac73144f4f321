/*
 * Drives the general-settings step of a Slack and Teams migration wizard: item-exists behaviour,
 * scheduling, special-character replacement, unauthenticated-user headers, member options, and an
 * incremental start date or day count. The constructor builds the option lists and defaults, then
 * adjusts texts and visibilities by MigrationConfig.MigrationModule. Several setters carry logic:
 * IsScheduledMigration starts fetching scheduled jobs, ReplaceWith rejects unsuitable characters,
 * IncrementalCreatedDateEnum resets the date inputs, and NoOfDaysInput parses and validates the
 * day count. NavigateToNextScreen then publishes a NavigationMessage on the event aggregator,
 * unless incremental load is on and the day count is invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.ScheduledMigration;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services;

namespace Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings
{
	public class SlackGlobalSettingsViewModel : BaseWidgetScreen
	{
		private List<ItemExistsCopyBehaviour> itemExistsCopyBehaviours;

		private SilentModeActionBehaviour silentModeActionBehaviour;

		private bool canShowMigratedFromMsg = false;

		/// <summary>
		/// Starts true, so while incremental load is on NavigateToNextScreen stays blocked until
		/// NoOfDaysInput receives a whole number of zero or more. Selecting CustomDate does this by
		/// setting the input to "0".
		/// </summary>
		private bool showInvalidErrorVisibility = true;

		private Path callOutPathData;

		private int callOutHeight;

		private int callOutWidth;

		private int callOutTxtblckWidth;

		private int calOutVerticalOffset;

		private string callOutText;

		private bool isFilterByRangeEnabled;

		private ScheduleConfigurationViewModel scheduleJobConfiguration;

		private bool isScheduledMigration;

		private ListCopyOption listCopyOption;

		private string specialChars;

		private string replaceWith;

		private bool canAllowSpecialChars;

		private bool isLimitto256;

		private ContentMigrationTemplateMessage contentMigrationTemplateMessage;

		private ImportCopyOptionsMessage importCopyOptionsMessage;

		private bool isFromSettings;

		private Visibility turboModeVisibility;

		private Visibility siteObjectsVisibility;

		private string conversationMigratedFromMsg = "Do you want to append the following header to each migrated message?";

		private string screenDescription = "Plan general settings for your migration such as Item exists behavior, scheduling, turbo mode and content migration options.";

		private string unAuthenticatedUserMsg = "This conversation migrated from <-- Channel name -->";

		private bool canAddNonExistingMembers = false;

		private Visibility canAddNonExistingMembersVisibility = Visibility.Collapsed;

		private bool _isIncrementalLoadEnabled = false;

		private IncrementalCreatedDate incrementalCreatedDateEnum;

		private DateTime migrationStartDate;

		/// <summary>
		/// Last accepted day count. Blank input resets it to 0, while negative or unparsable input
		/// leaves it unchanged.
		/// </summary>
		private int noOfDays = 0;

		private string noOfDaysInput;

		private string validationError;

		private bool isDMMigration;

		public List<ItemExistsCopyBehaviour> ItemExistsCopyBehaviours
		{
			get
			{
				return itemExistsCopyBehaviours;
			}
			set
			{
				itemExistsCopyBehaviours = value;
				NotifyOfPropertyChange(() => ItemExistsCopyBehaviours);
			}
		}

		public SilentModeActionBehaviour SilentModeActionBehaviour
		{
			get
			{
				return silentModeActionBehaviour;
			}
			set
			{
				silentModeActionBehaviour = value;
				NotifyOfPropertyChange(() => SilentModeActionBehaviour);
			}
		}

		public Path CallOutPathData
		{
			get
			{
				return callOutPathData;
			}
			set
			{
				callOutPathData = value;
				NotifyOfPropertyChange(() => CallOutPathData);
			}
		}

		public int CallOutHeight
		{
			get
			{
				return callOutHeight;
			}
			set
			{
				callOutHeight = value;
				NotifyOfPropertyChange(() => CallOutHeight);
			}
		}

		public int CallOutWidth
		{
			get
			{
				return callOutWidth;
			}
			set
			{
				callOutWidth = value;
				NotifyOfPropertyChange(() => CallOutWidth);
			}
		}

		public int CallOutTxtblckWidth
		{
			get
			{
				return callOutTxtblckWidth;
			}
			set
			{
				callOutTxtblckWidth = value;
				NotifyOfPropertyChange(() => CallOutTxtblckWidth);
			}
		}

		public int CalOutVerticalOffset
		{
			get
			{
				return calOutVerticalOffset;
			}
			set
			{
				calOutVerticalOffset = value;
				NotifyOfPropertyChange(() => CalOutVerticalOffset);
			}
		}

		public string CallOutText
		{
			get
			{
				return callOutText;
			}
			set
			{
				callOutText = value;
				NotifyOfPropertyChange(() => CallOutText);
			}
		}

		public bool IsFilterByRangeEnabled
		{
			get
			{
				return isFilterByRangeEnabled;
			}
			set
			{
				isFilterByRangeEnabled = value;
				NotifyOfPropertyChange(() => IsFilterByRangeEnabled);
			}
		}

		public ScheduleConfigurationViewModel ScheduleJobConfiguration
		{
			get
			{
				return scheduleJobConfiguration;
			}
			set
			{
				scheduleJobConfiguration = value;
				NotifyOfPropertyChange(() => ScheduleJobConfiguration);
			}
		}

		public bool IsScheduledMigration
		{
			get
			{
				return isScheduledMigration;
			}
			set
			{
				isScheduledMigration = value;
				NotifyOfPropertyChange(() => IsScheduledMigration);

				// Only switching on has side effects: buffer time is added, then master jobs for
				// the current module are fetched on a background task that the setter does not
				// wait for. Switching off leaves the schedule configuration as it is.
				if (value)
				{
					ScheduleJobConfiguration?.AddBufferTime();
					Task.Run(
						() => ScheduleJobConfiguration?.FetchMasterJobsAsync(
							MigrationConfig.MigrationModule, 0));
				}
			}
		}

		public ListCopyOption ListCopyOption
		{
			get
			{
				return listCopyOption;
			}
			set
			{
				listCopyOption = value;
				NotifyOfPropertyChange(() => ListCopyOption);
			}
		}

		public string SpecialChars
		{
			get
			{
				return specialChars;
			}
			set
			{
				specialChars = value;
				NotifyOfPropertyChange(() => SpecialChars);
			}
		}

		/// <summary>
		/// Characters a replacement may not be. PopulateSpecialCharacters fills this in the
		/// constructor, and while it is null ReplaceWith accepts nothing.
		/// </summary>
		private List<string> SpecialCharacters { get; set; }

		public string ReplaceWith
		{
			get
			{
				return replaceWith;
			}
			set
			{
				// Accepts at most one character that is neither "." nor in SpecialCharacters. Any
				// other value is dropped silently, with no notification, and the previous value
				// stays. For example, "_" is taken, while "#" and "ab" are ignored.
				if (value != "." && SpecialCharacters != null
					&& SpecialCharacters.FirstOrDefault(s => s == value) == null
					&& value.Length <= 1)
				{
					replaceWith = value;
					NotifyOfPropertyChange(() => ReplaceWith);
				}
			}
		}

		public bool CanAllowSpecialChars
		{
			get
			{
				return canAllowSpecialChars;
			}
			set
			{
				canAllowSpecialChars = value;
				NotifyOfPropertyChange(() => CanAllowSpecialChars);
			}
		}

		public bool IsLimitto256
		{
			get
			{
				return isLimitto256;
			}
			set
			{
				isLimitto256 = value;
				NotifyOfPropertyChange(() => IsLimitto256);
			}
		}

		public ContentMigrationTemplateMessage ContentMigrationTemplateMessage
		{
			get
			{
				return contentMigrationTemplateMessage;
			}
			set
			{
				contentMigrationTemplateMessage = value;
				NotifyOfPropertyChange(() => ContentMigrationTemplateMessage);
			}
		}

		public ImportCopyOptionsMessage ImportCopyOptionsMessage
		{
			get
			{
				return importCopyOptionsMessage;
			}
			set
			{
				importCopyOptionsMessage = value;
				NotifyOfPropertyChange(() => ImportCopyOptionsMessage);
			}
		}

		public bool EnableTurboButton
		{
			get;
			set;
		}

		public bool IsFromSettings
		{
			get
			{
				return isFromSettings;
			}
			set
			{
				isFromSettings = value;
				NotifyOfPropertyChange(() => IsFromSettings);
			}
		}

		public Visibility TurboModeVisibility
		{
			get
			{
				return turboModeVisibility;
			}
			set
			{
				turboModeVisibility = value;
				NotifyOfPropertyChange(() => TurboModeVisibility);
			}
		}

		public Visibility SiteObjectsVisibility
		{
			get { return siteObjectsVisibility; }
			set
			{
				siteObjectsVisibility = value;
				NotifyOfPropertyChange(() => SiteObjectsVisibility);
			}
		}

		public bool CanShowMigratedFromMsg
		{
			get
			{
				return canShowMigratedFromMsg;
			}
			set
			{
				canShowMigratedFromMsg = value;
				NotifyOfPropertyChange(() => CanShowMigratedFromMsg);
			}
		}

		public bool IsIncrementalLoadEnabled
		{
			get => _isIncrementalLoadEnabled;
			set
			{
				if (_isIncrementalLoadEnabled != value)
				{
					_isIncrementalLoadEnabled = value;
					NotifyOfPropertyChange(() => IsIncrementalLoadEnabled);
				}
			}
		}

		public IncrementalCreatedDate IncrementalCreatedDateEnum
		{
			get => incrementalCreatedDateEnum;
			set
			{
				if (incrementalCreatedDateEnum != value)
				{
					incrementalCreatedDateEnum = value;

					// Today resets the start date to now. CustomDate zeroes the day count and
					// keeps a start date that was already set. Selecting the value that is already
					// current does nothing, because of the check above.
					if (value == IncrementalCreatedDate.Today)
					{
						MigrationStartDate = DateTime.Now;
					}
					else if (value == IncrementalCreatedDate.CustomDate)
					{
						NoOfDays = 0;
						// Going through the input setter, not just NoOfDays, keeps the text, the
						// error and the blocking flag in step. "0" parses, so
						// ShowInvalidErrorVisibility becomes false, unless the text already was
						// "0" and the setter skips its work.
						NoOfDaysInput = "0";
						if (MigrationStartDate == default || MigrationStartDate == DateTime.MinValue)
						{
							MigrationStartDate = DateTime.Now;
						}
					}

					NotifyOfPropertyChange(() => IncrementalCreatedDateEnum);
				}
			}
		}

		public DateTime MigrationStartDate
		{
			get { return migrationStartDate; }
			set
			{
				migrationStartDate = value;
				NotifyOfPropertyChange(() => MigrationStartDate);
			}
		}

		public int NoOfDays
		{
			get { return noOfDays; }
			set
			{
				noOfDays = value;
				NotifyOfPropertyChange(() => NoOfDays);
			}
		}

		public string NoOfDaysInput
		{
			get => noOfDaysInput;
			set
			{
				if (noOfDaysInput != value)
				{
					noOfDaysInput = value;

					// Blank input sets NoOfDays to 0 but still counts as an error. For example,
					// "-3" and "abc" set an error and keep the old NoOfDays, while "7" sets
					// NoOfDays to 7 and clears the error. ShowInvalidErrorVisibility mirrors
					// whether an error is shown.
					if (string.IsNullOrWhiteSpace(value))
					{
						NoOfDays = 0;
						ValidationError = "Please enter number of days.";
						ShowInvalidErrorVisibility = true;
					}
					else
					{
						// int.TryParse rejects decimals, inner spaces and values outside int's
						// range, so "1.5" or "99999999999" get the valid-number error.
						if (int.TryParse(value, out int days))
						{
							if (days < 0)
							{
								ValidationError = "Number of days cannot be negative.";
								ShowInvalidErrorVisibility = true;
							}
							else
							{
								NoOfDays = days;
								ValidationError = null;
								ShowInvalidErrorVisibility = false;
							}
						}
						else
						{
							ValidationError = "Please enter a valid number.";
							ShowInvalidErrorVisibility = true;
						}
					}

					NotifyOfPropertyChange(() => NoOfDaysInput);
				}
			}
		}

		public string ValidationError
		{
			get => validationError;
			set
			{
				validationError = value;
				NotifyOfPropertyChange(() => ValidationError);
			}
		}

		public bool ShowInvalidErrorVisibility
		{
			get { return showInvalidErrorVisibility; }
			set
			{
				showInvalidErrorVisibility = value;
				NotifyOfPropertyChange(() => ShowInvalidErrorVisibility);
			}
		}

		public bool IsDMMigration
		{
			get { return isDMMigration; }
			set
			{
				isDMMigration = value;
				NotifyOfPropertyChange(() => IsDMMigration);
			}
		}

		public string ConversationMigratedFromMsg
		{
			get { return conversationMigratedFromMsg; }
			set
			{
				conversationMigratedFromMsg = value;
				NotifyOfPropertyChange(() => conversationMigratedFromMsg);
			}
		}

		public string ScreenDescription
		{
			get { return screenDescription; }
			set
			{
				screenDescription = value;
				NotifyOfPropertyChange(() => ScreenDescription);
			}
		}

		public string UnAuthenticatedUserMsg
		{
			get { return unAuthenticatedUserMsg; }
			set
			{
				unAuthenticatedUserMsg = value;
				NotifyOfPropertyChange(() => UnAuthenticatedUserMsg);
			}
		}

		public bool CanAddNonExistingMembers
		{
			get { return canAddNonExistingMembers; }
			set
			{
				canAddNonExistingMembers = value;
				NotifyOfPropertyChange(() => CanAddNonExistingMembers);
			}
		}

		public Visibility CanAddNonExistingMembersVisibility
		{
			get { return canAddNonExistingMembersVisibility; }
			set
			{
				canAddNonExistingMembersVisibility = value;
				NotifyOfPropertyChange(() => CanAddNonExistingMembersVisibility);
			}
		}

		/// <summary>
		/// nextScreenNumber becomes the target of NavigateToNextScreen, and hasAzureConnection only
		/// decides whether the turbo button is enabled.
		/// </summary>
		public SlackGlobalSettingsViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory,
			Guid parentId, int nextScreenNumber, bool hasAzureConnection)
			: base(eventAggregator, migrationBaseFactory, parentId)
		{
			NextScreenNumber = nextScreenNumber;
			// Cast and ToList produce a new list, so the removal below changes only the choices
			// offered on this screen.
			ItemExistsCopyBehaviours = Enum.GetValues(typeof(ItemExistsCopyBehaviour)).Cast<ItemExistsCopyBehaviour>().ToList();
			// Remove Overwrite unchanged items for Teams
			ItemExistsCopyBehaviours.Remove(ItemExistsCopyBehaviour.OverwriteUnchanged);
			SilentModeActionBehaviour = new SilentModeActionBehaviour();
			ScheduleJobConfiguration = new ScheduleConfigurationViewModel();
			PopulateSpecialCharacters();
			// Import options start with "_" as the replacement and with special characters
			// allowed. This object is separate from this view model's own ReplaceWith and
			// CanAllowSpecialChars properties, which keep their initial values.
			ImportCopyOptionsMessage = new ImportCopyOptionsMessage { ReplaceWith = "_", CanAllowSpecialChars = true };
			// The Teams runs merge into a team or channel that exists already, as the review says.
			ContentMigrationTemplateMessage = new ContentMigrationTemplateMessage
			{
				SilentModeActionBehaviour = new SilentModeActionBehaviour { SiteObjectExistsBehaviour = SiteObjectExistsBehaviour.MergeSourceWithDestination }
			};
			IsDMMigration = MigrationBaseFactory.MigrationConfig.MigrationModule == MigrationModule.SlackDirectMessage;

			EnableTurboButton = hasAzureConnection;
			ScheduleJobConfiguration.SetIsTeamsModule(MigrationConfig.MigrationModule);

			// Modules other than group direct messages and public channels keep the header texts
			// and the description from the field initializers.
			if (MigrationConfig.MigrationModule == MigrationModule.SlackGroupDirectMessage)
			{
				ConversationMigratedFromMsg = "Do you want to append following header to each migrated messages in case of unmapped and unauthenticated users";
				ScreenDescription = "Plan general settings for your migration, such as item existence behavior and other migration options.";
				UnAuthenticatedUserMsg = "This conversation migrated from <-- User/Group name -->";
			}

			if (MigrationConfig.MigrationModule == MigrationModule.SlackPublicChannel)
			{
				ConversationMigratedFromMsg = "Do you want to append the following header to each unauthenticated user message?";
				ScreenDescription = "Plan general settings for your migration, such as item existence behavior and other migration options.";
				UnAuthenticatedUserMsg = "This conversation migrated from <-- Channel name -->";
			}

			// The add-non-existing-members option is shown only for public and private channels (the
			// channel contents and private channels wizards, MsTeams and SLACKPRIVATECHANNELS, whose jobs carry it).
			if (MigrationConfig.MigrationModule == MigrationModule.SlackPublicChannel || MigrationConfig.MigrationModule == MigrationModule.SlackPrivateChannel
				|| MigrationConfig.MigrationModule == MigrationModule.MsTeams || MigrationConfig.MigrationModule == MigrationModule.SLACKPRIVATECHANNELS)
			{
				CanAddNonExistingMembersVisibility = Visibility.Visible;
			}

			// The start date has not been set yet at this point, so it becomes the current time.
			// NoOfDays is still 0 here, so of the two branches below the CustomDate one is taken.
			if (migrationStartDate == DateTime.MinValue || migrationStartDate == default)
			{
				MigrationStartDate = DateTime.Now;
			}

			if (NoOfDays > 0)
			{
				IncrementalCreatedDateEnum = IncrementalCreatedDate.Today;
			}
			else if (MigrationStartDate > DateTime.MinValue && MigrationStartDate != default)
			{
				IncrementalCreatedDateEnum = IncrementalCreatedDate.CustomDate;
			}
		}

		/// <summary>
		/// Fills SpecialCharacters and builds the hint shown to the user, for example "(Ex: &amp;,
		/// /, \, ...)". It must run before ReplaceWith can accept any value.
		/// </summary>
		private void PopulateSpecialCharacters()
		{
			SpecialCharacters = new List<string>
			{
				"&",
				"/",
				"\\",
				":",
				"*",
				"?",
				"\"",
				"<",
				">",
				"|",
				"#",
				"{",
				"}",
				"%",
				"~",
				";"
			};

			SpecialChars = string.Join(", ", SpecialCharacters.ToArray());
			SpecialChars = $"(Ex: {SpecialChars})";
		}

		/// <summary>
		/// Builds a callout outline: a rectangle (width - 20) wide and (height - 5) tall with a
		/// 20-wide, 10-deep pointer below its middle. E.g. width 200, height 50: text width 180,
		/// tipLeft 80, boxBottom 45, offset -90, path M 80,45 L90,55 L100,45 L180,45 L180,0 L0,0
		/// L0,45 L80,45.
		/// </summary>
		public void MouseOverCallOut(int width, int height, string callOutText)
		{
			// A new Path is built on each call. Its geometry uses the same numbers the layout
			// properties receive, so the outline and the text block stay the same size.
			CallOutPathData = new Path();
			CallOutText = callOutText;
			string callOutPathFormat = "M {0},{1} L{2},{3} L{4},{5} L{6},{7} L{8},0 L0,0 L0,{9} L{10},{11}";

			CallOutWidth = width;
			CallOutHeight = height;
			CallOutTxtblckWidth = width - 20;

			int tipLeft = CallOutTxtblckWidth / 2 - 10;
			int boxBottom = height - 5;
			CalOutVerticalOffset = -tipLeft - 10;
			// Arguments follow the placeholders in order: pointer start, tip and pointer end, then
			// the box corners from bottom right, up over the top to bottom left, and back to the
			// pointer start.
			CallOutPathData.Data = Geometry.Parse(string.Format(callOutPathFormat, tipLeft, boxBottom, tipLeft + 10, boxBottom + 10, tipLeft + 20, boxBottom, CallOutTxtblckWidth, boxBottom, CallOutTxtblckWidth, boxBottom, tipLeft, boxBottom));
		}

		/// <summary>
		/// The message is published with PublishOnCurrentThread, so subscribers handle it on the
		/// calling thread before this method returns.
		/// </summary>
		public void NavigateToNextScreen()
		{
			// Navigation is held back only while incremental load is on and the day count is
			// invalid. With incremental load off, a leftover error does not block.
			if (IsIncrementalLoadEnabled && ShowInvalidErrorVisibility)
			{
				return;
			}
			// Fire event for Screen navigation
			EventAggregator.PublishOnCurrentThread(
				new NavigationMessage
				{
					ScreenNumber = NextScreenNumber,
					ViewModelId = ParentViewModelId
				});
		}
	}
}
