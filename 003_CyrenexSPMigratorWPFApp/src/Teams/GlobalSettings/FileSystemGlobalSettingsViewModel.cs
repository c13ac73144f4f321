/*
 * Holds the editable global copy settings that the file-system settings view binds to, with most
 * setters raising Caliburn.Micro change notifications so bindings refresh. The constructor seeds
 * the copy-behaviour choices and default message objects, and fills the special-character list
 * that the ReplaceWith setter checks input against. MouseOverCallOut rebuilds a speech-bubble Path
 * and its size and offset properties from a width, height and text on every call. Setting
 * IsScheduledMigration also starts a background load of scheduled items on the schedule
 * configuration view model. NavigateToNextScreen publishes a navigation message built from the
 * screen number given at construction and the base class's ParentViewModelId.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.ScheduledMigration;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings
{
    public class FileSystemGlobalSettingsViewModel : BaseWidgetScreen
    {
        #region Fields
        private List<ItemExistsCopyBehaviour> itemExistsCopyBehaviours;
        private SilentModeActionBehaviour silentModeActionBehaviour;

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

        #endregion

        #region Properties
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
                return this.callOutPathData;
            }
            set
            {
                this.callOutPathData = value;
                NotifyOfPropertyChange(() => CallOutPathData);
            }
        }
        public int CallOutHeight
        {
            get
            {
                return this.callOutHeight;
            }
            set
            {
                this.callOutHeight = value;
                NotifyOfPropertyChange(() => CallOutHeight);
            }
        }
        public int CallOutWidth
        {
            get
            {
                return this.callOutWidth;
            }
            set
            {
                this.callOutWidth = value;
                NotifyOfPropertyChange(() => CallOutWidth);
            }
        }
        public int CallOutTxtblckWidth
        {
            get
            {
                return this.callOutTxtblckWidth;
            }
            set
            {
                this.callOutTxtblckWidth = value;
                NotifyOfPropertyChange(() => CallOutTxtblckWidth);
            }
        }
        public int CalOutVerticalOffset
        {
            get
            {
                return this.calOutVerticalOffset;
            }
            set
            {
                this.calOutVerticalOffset = value;
                NotifyOfPropertyChange(() => CalOutVerticalOffset);
            }
        }
        public string CallOutText
        {
            get
            {
                return this.callOutText;
            }
            set
            {
                this.callOutText = value;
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
                // The load runs on the thread pool and is not awaited, so the setter returns at
                // once. It starts on every assignment, true or false, even when the value is
                // unchanged, and the null-conditional skips it when ScheduleJobConfiguration is
                // null.
                Task.Run(() => ScheduleJobConfiguration?.GetScheduledItemsAsync());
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
        /// Set only by PopulateSpecialCharacters. While it is still null, the ReplaceWith setter
        /// rejects every value.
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
                // Invalid input is dropped silently: the field keeps its old value and no
                // notification is raised. Accepted values are at most one character, not ".", and
                // not in SpecialCharacters. For example, "_" and "" are stored, while "#" (listed)
                // and "ab" (too long) are ignored.
                if (value != "." && SpecialCharacters != null && SpecialCharacters.FirstOrDefault(s => s == value) == null &&
                    value.Length <= 1)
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

        /// <summary>
        /// Plain auto-property without change notification, so a later change does not reach a
        /// binding that has already read it.
        /// </summary>
        public bool EnableTurboButton { get; set; }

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

        #endregion

        #region Constructor
        public FileSystemGlobalSettingsViewModel(IEventAggregator eventAggregator,
                                                 IMigrationBaseFactory migrationBaseFactory,
                                                 Guid parentId,
                                                 int nextScreenNumber,
                                                 bool hasAzureConnection) : base(eventAggregator, migrationBaseFactory, parentId)
        {
            NextScreenNumber = nextScreenNumber;
            // Offers every ItemExistsCopyBehaviour value except UpdateCheckinDraft, in enum
            // declaration order.
            ItemExistsCopyBehaviours = (Enum.GetValues(typeof(ItemExistsCopyBehaviour)).Cast<ItemExistsCopyBehaviour>()).ToList();
            ItemExistsCopyBehaviours.Remove(ItemExistsCopyBehaviour.UpdateCheckinDraft);
            SilentModeActionBehaviour = new SilentModeActionBehaviour();
            ScheduleJobConfiguration = new ScheduleConfigurationViewModel();
            // Runs before anything can set ReplaceWith, because the setter rejects every value
            // until SpecialCharacters exists. This view model's own ReplaceWith stays null. The
            // "_" below is set only on the ImportCopyOptionsMessage and is a separate value.
            PopulateSpecialCharacters();
            ImportCopyOptionsMessage = new ImportCopyOptionsMessage()
            {
                ReplaceWith = "_",
                CanAllowSpecialChars = true
            };
            // Gets its own new SilentModeActionBehaviour, a different instance from the
            // SilentModeActionBehaviour property set above.
            ContentMigrationTemplateMessage = new ContentMigrationTemplateMessage()
            {
                SilentModeActionBehaviour = new SilentModeActionBehaviour()
            };
            // Copied once, so the turbo option follows the Azure connection state as it was at
            // construction.
            EnableTurboButton = hasAzureConnection;
        }
        #endregion


        #region Private Methods
        private void PopulateSpecialCharacters()
        {
            // The sixteen single-character strings that ReplaceWith refuses as a replacement.
            SpecialCharacters = new List<string>() { "&", "/", "\\", ":", "*", "?", "\"", "<", ">", "|", "#", "{", "}", "%", "~", ";" };
            SpecialChars = string.Join(", ", SpecialCharacters.ToArray());
            // Builds the display hint shown to the user, such as "(Ex: &, /, \, ...)", with the
            // entries joined by ", ".
            SpecialChars = "(Ex: " + SpecialChars + ")";
        }
        #endregion

        #region Control Events

        public void MouseOverCallOut(int width, int height, string callOutText)
        {
            // A fresh Path is created on each hover, replacing the previous one instead of
            // reshaping it.
            this.CallOutPathData = new Path();
            this.CallOutText = callOutText;
            // Traces a rectangle with a 10-pixel downward triangle notch on its bottom edge. The
            // drawing starts at the notch's left corner, runs to the tip and back up, then goes
            // round the right, top and left sides back to the start.
            string pathData = @"M {0},{1} L{2},{3} L{4},{5} L{6},{7} L{8},0 L0,0 L0,{9} L{10},{11}";

            this.CallOutWidth = width;
            this.CallOutHeight = height;
            // The text block is 20 pixels narrower than the callout, and the bubble is drawn at
            // the text block's width.
            this.CallOutTxtblckWidth = width - 20;

            // Puts the 20-pixel-wide notch about the centre of the text width. With width 200 and
            // height 50, the text width is 180 and xpoint is 80, so the notch spans x 80 to 100
            // with its tip at x 90.
            int xpoint = (this.CallOutTxtblckWidth / 2)-10;
            // For the same example, the offset is -90, half the text width, shifting the bubble
            // left so the notch tip lines up with the hovered point.
            this.CalOutVerticalOffset = -xpoint-10;

            // The bubble's bottom edge sits 5 pixels above the given height. The notch tip at
            // ypoint + 10 therefore ends 5 pixels below it, at 55 for height 50.
            int ypoint = height - 5;

            // Arguments map in order to {0}..{11}. For width 200 and height 50 the result is "M
            // 80,45 L90,55 L100,45 L180,45 L180,0 L0,0 L0,45 L80,45".
            this.CallOutPathData.Data = Geometry.Parse(string.Format(pathData,
                xpoint, ypoint,
                xpoint + 10, ypoint + 10,
                xpoint + 20, ypoint,
                this.CallOutTxtblckWidth, ypoint,
                this.CallOutTxtblckWidth, ypoint,
                xpoint, ypoint));
        }
        #endregion

        #region Navigation
        public void NavigateToNextScreen()
        {
            // Handlers run synchronously on the caller's thread before this method returns.
            EventAggregator.PublishOnCurrentThread(new NavigationMessage { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId });
        }
        #endregion
    }
}
