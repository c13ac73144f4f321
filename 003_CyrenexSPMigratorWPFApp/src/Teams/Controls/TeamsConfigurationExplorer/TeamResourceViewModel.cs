namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer
{
    using System.Collections.Generic;
    using System.Linq.Expressions;

    using Caliburn.Micro;

    using Cyrenex.SPMigrator.SKModels;
    using Cyrenex.SPMigrator.SKModels.Teams;

    /// <summary>
    /// The Team resource view model.
    /// </summary>
    public class TeamResourceViewModel : PropertyChangedBase
    {
        /// <summary>
        /// The is valid group name.
        /// </summary>
        private bool isValidName = true;
        
        /// <summary>
        /// The team.
        /// </summary>
        private SKTenantGroup team;

        /// <summary>
        /// The Destination name.
        /// </summary>
        private string destName;

        /// <summary>
        /// The Destination alias.
        /// </summary>
        private string groupAlias = string.Empty;

        /// <summary>
        /// The kind of team.
        /// </summary>
        private KindOfTeam kindOfTeam;

        /// <summary>
        /// The kind of channel.
        /// </summary>
        private KindOfChannel kindOfChannel;

        /// <summary>
        /// The description.
        /// </summary>
        private string description;

        /// <summary>
        /// The can migrate.
        /// </summary>
        private bool canMigrate = true;

        /// <summary>
        /// The is group exist.
        /// </summary>
        private bool isGroupExist;

        /// <summary>
        /// The group aliases message.
        /// </summary>
        private string groupAliasesMsg;

        /// <summary>
        /// The action description.
        /// </summary>
        private string actionDescription;

        /// <summary>
        /// The error message.
        /// </summary>
        private string errorMessage;

        /// <summary>
        /// Every property except Channels and UserInfo raises PropertyChanged from its setter.
        /// Those two are plain auto-properties, so replacing them never notifies the screen.
        /// </summary>
        public TeamResourceViewModel()
        {
            // Channels starts as an empty list rather than null, so callers can add to it
            // directly. Its List type reports no adds or removals to bindings.
            this.Channels = new List<ChannelResource>();
        }

        /// <summary>
        /// Gets or sets the team.
        /// </summary>
        public SKTenantGroup Team
        {
            get
            {
                return this.team;
            }

            set
            {
                // There is no equality check, so every assignment raises PropertyChanged, even
                // when the new value equals the old one. The same holds for each setter below.
                this.team = value;
                // The lambda resolves to the property name "Team", so a rename keeps the
                // notification in step with the property.
                this.NotifyOfPropertyChange(() => this.Team);
            }
        }

        /// <summary>
        /// Gets or sets the user info.
        /// </summary>
        public CurrentUserAddingInfo UserInfo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is valid group name.
        /// </summary>
        public bool IsValidName
        {
            get
            {
                // Starts true, so a new item counts as valid until something sets it false.
                return this.isValidName;
            }

            set
            {
                this.isValidName = value;
                this.NotifyOfPropertyChange(() => this.IsValidName);
            }
        }

        /// <summary>
        /// Gets or sets the destination group name.
        /// </summary>
        public string DestName
        {
            get
            {
                return this.destName;
            }

            set
            {
                this.destName = value;
                this.NotifyOfPropertyChange(() => this.DestName);
            }
        }

        /// <summary>
        /// Gets or sets the destination group alias.
        /// </summary>
        public string GroupAlias
        {
            get
            {
                // Starts as an empty string, whereas DestName, Description and the message
                // properties start null.
                return this.groupAlias;
            }

            set
            {
                this.groupAlias = value;
                this.NotifyOfPropertyChange(() => this.GroupAlias);
            }
        }

        /// <summary>
        /// Gets or sets the kind of team.
        /// </summary>
        public KindOfTeam KindOfTeam
        {
            get
            {
                // Starts at KindOfTeam's zero value until set; KindOfChannel likewise starts at
                // its own zero value.
                return this.kindOfTeam;
            }

            set
            {
                this.kindOfTeam = value;
                this.NotifyOfPropertyChange(() => this.KindOfTeam);
            }
        }

        /// <summary>
        /// Gets or sets the kind of channel.
        /// </summary>
        public KindOfChannel KindOfChannel
        {
            get
            {
                return this.kindOfChannel;
            }

            set
            {
                this.kindOfChannel = value;
                this.NotifyOfPropertyChange(() => this.KindOfChannel);
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                this.description = value;
                this.NotifyOfPropertyChange(() => this.Description);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether can migrate.
        /// </summary>
        public bool CanMigrate
        {
            get
            {
                // Starts true, so a new item is migratable until something sets it false.
                return this.canMigrate;
            }

            set
            {
                this.canMigrate = value;
                this.NotifyOfPropertyChange(() => this.CanMigrate);
            }
        }

        /// <summary>
        /// Gets or sets the channels.
        /// </summary>
        public List<ChannelResource> Channels { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is group exist.
        /// </summary>
        public bool IsGroupExist
        {
            get
            {
                return this.isGroupExist;
            }
            set
            {
                // Only stored and reported here; setting it changes no other property.
                this.isGroupExist = value;
                this.NotifyOfPropertyChange(() => this.IsGroupExist);
            }
        }

        /// <summary>
        /// Gets or sets the group aliases message.
        /// </summary>
        public string GroupAliasesMsg
        {
            get
            {
                return this.groupAliasesMsg;
            }
            set
            {
                this.groupAliasesMsg = value;
                this.NotifyOfPropertyChange(() => this.GroupAliasesMsg);
            }
        }

        /// <summary>
        /// Gets or sets the action description.
        /// </summary>
        public string ActionDescription
        {
            get
            {
                return this.actionDescription;
            }
            set
            {
                this.actionDescription = value;
                this.NotifyOfPropertyChange(() => this.ActionDescription);
            }
        }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }
            set
            {
                this.errorMessage = value;
                this.NotifyOfPropertyChange(() => this.ErrorMessage);
            }
        }
    }
}
