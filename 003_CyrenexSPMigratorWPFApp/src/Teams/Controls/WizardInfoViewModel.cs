/*
 * Holds display data for a step wizard, namely the step list, the current step and its title
 * texts, and turns a clicked step into a navigation request. The short constructor stores the
 * event aggregator, the parent id and a copy of the steps. The long one also keeps a migration
 * config, fills the texts for the given migration module and marks the instance as a module
 * wizard. WizardStepSelected then publishes a NavigationMessage on the UI thread. Its target id is
 * the config's Id for module wizards and the parent id otherwise.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
    public class WizardInfoViewModel : PropertyChangedBase
    {
        private int currentStep;

        public int CurrentStep
        {
            get { return currentStep; }
            set { currentStep = value; NotifyOfPropertyChange(() => CurrentStep); }
        }

        private BindableCollection<WizardStep> wizardSteps;

        public BindableCollection<WizardStep> WizardSteps
        {
            get { return wizardSteps; }
            set { wizardSteps = value; NotifyOfPropertyChange(() => WizardSteps); }
        }

        private string moduleDescription;

        public string ModuleDescription
        {
            get { return moduleDescription; }
            set { moduleDescription = value; NotifyOfPropertyChange(() => ModuleDescription); }
        }

        private string wizardName;

        public string WizardName
        {
            get { return wizardName; }
            set { wizardName = value; NotifyOfPropertyChange(() => WizardName); }
        }
        private string wizardDescription;

        public string WizardDescription
        {
            get { return wizardDescription; }
            set { wizardDescription = value; NotifyOfPropertyChange(() => WizardDescription); }
        }

        private Guid _parentId;
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Backs AlternateIndexCount, which holds the number of steps given to the constructor and
        /// supplies the count shown in WizardDescription.
        /// </summary>
        private int alternateIndex;

        public int AlternateIndexCount
        {
            get { return alternateIndex; }
            set
            {
                alternateIndex = value;
                NotifyOfPropertyChange(() => AlternateIndexCount);
            }
        }
        private string moduleHeader;

        public string ModuleHeader
        {
            get { return moduleHeader; }
            set { moduleHeader = value; NotifyOfPropertyChange(() => ModuleHeader); }
        }

        /// <summary>
        /// Copied unchanged into every NavigationMessage. It stays false unless the long
        /// constructor receives true.
        /// </summary>
        private bool _isScreenNumberZigzag;
        /// <summary>
        /// Read only in WizardStepSelected, and only when _isTeamsModule is set.
        /// </summary>
        private MigrationConfigPackage _migrationConfig;
        /// <summary>
        /// Set only by the long constructor. It decides whether navigation sends the config Id or
        /// _parentId.
        /// </summary>
        private bool _isTeamsModule;

        /// <summary>
        /// This constructor chains to the short one first, so AlternateIndexCount already holds the
        /// step count when Initialize builds the description. migrationConfig must be a non-null
        /// CyrenexBaseConfig, because WizardStepSelected casts it to read its Id.
        /// </summary>
        public WizardInfoViewModel(IEventAggregator eventAggregator, List<WizardStep> wizardSteps, MigrationModule migrationModule, Guid parentId, MigrationConfigPackage migrationConfig, bool isScreenNumberZigzag=false)
            :this(eventAggregator, wizardSteps, parentId)
        {
            _migrationConfig = migrationConfig;
            _isScreenNumberZigzag = isScreenNumberZigzag;
            _isTeamsModule = true;
            this.Initialize(migrationModule);
        }
        /// <summary>
        /// Copies the list into a new BindableCollection, so later changes to the caller's list do
        /// not appear in WizardSteps. wizardSteps must not be null. An instance built only this way
        /// navigates with _parentId.
        /// </summary>
        public WizardInfoViewModel(IEventAggregator eventAggregator, List<WizardStep> wizardSteps,Guid parentId)
        {
            _parentId = parentId;
            _eventAggregator = eventAggregator;
            this.WizardSteps = new BindableCollection<WizardStep>(wizardSteps);
            this.AlternateIndexCount = wizardSteps.Count;
        }

        /// <summary>
        /// Picks the texts for one module. Every listed case uses the same title and embeds the
        /// step count, so 6 steps gives "6 steps to include in your Teams Migration", or a
        /// module-specific ending for some cases.
        /// </summary>
        private void Initialize(MigrationModule migrationModule)
        {
            switch (migrationModule)
            {
                case MigrationModule.SharepointToTeams:
                    this.WizardName = @"Teams Wizard";
                    this.WizardDescription = $@"{this.AlternateIndexCount} steps to include in your Teams Migration";
                    this.ModuleHeader = "SharePoint to Teams";
                    this.ModuleDescription = "SharePoint to Teams transformation is a cakewalk with Cyrenex";
                    break;
                case MigrationModule.TeamsToTeams:
                    this.WizardName = @"Teams Wizard";
                    this.WizardDescription = $@"{this.AlternateIndexCount} steps to include in your Teams Migration";
                    // From here on the cases assign the moduleHeader field, not ModuleHeader, so
                    // no header change notification is raised. Several modules also share the same
                    // header text, so the header alone does not identify the module.
                    moduleHeader = "Teams to Teams";
                    this.ModuleDescription = "Teams migration is so easy with Cyrenex";
                    break;
                case MigrationModule.TeamsToTeamsContent:
                    this.WizardName = @"Teams Wizard";
                    this.WizardDescription = $@"{this.AlternateIndexCount} steps to include in your Teams Content Migration";
                    moduleHeader = "Teams to Teams Content";
                    this.ModuleDescription = "Teams content migration is so easy with Cyrenex";
                    break;
                case MigrationModule.SlackToTeams:
                    this.WizardName = @"Teams Wizard";
                    this.WizardDescription = $@"{this.AlternateIndexCount} steps to include in your Teams Migration";
                    moduleHeader = "Slack to Teams";
                    this.ModuleDescription = "Slack to Teams migration is so easy with Cyrenex";
                    break;
                case MigrationModule.SlackToTeamsContent:
                    this.WizardName = @"Teams Wizard";
                    this.WizardDescription = $@"{this.AlternateIndexCount} steps to include in your Teams Migration";
                    moduleHeader = "Slack to Teams";
                    this.ModuleDescription = "Slack to Teams content migration is so easy with Cyrenex";
                    break;
                case MigrationModule.SlackToTeamsChat:
                    this.WizardName = @"Teams Wizard";
                    this.WizardDescription = $@"{this.AlternateIndexCount} steps to include in your Teams Migration";
                    moduleHeader = "Slack to Teams";
                    this.ModuleDescription = "Slack to Teams chat migration is so easy with Cyrenex";
                    break;
                case MigrationModule.SlackToTeamsUserContentChat:
                    this.WizardName = @"Teams Wizard";
                    this.WizardDescription = $@"{this.AlternateIndexCount} steps to include in your Chat Migration";
                    moduleHeader = "Slack to Teams";
                    this.ModuleDescription = "Slack to Teams users chat migration is so easy with Cyrenex";
                    break;
                case MigrationModule.SlackToTeamsPrivateChannel:
                    this.WizardName = @"Teams Wizard";
                    this.WizardDescription = $@"{this.AlternateIndexCount} steps to include in your Slack private channel migration";
                    moduleHeader = "Slack to Teams";
                    this.ModuleDescription = "Slack Private channels to Teams is so easy with Cyrenex";
                    break;
                case MigrationModule.FileSystemToTeams:
                    this.WizardName = @"Teams Wizard";
                    this.WizardDescription = $@"{this.AlternateIndexCount} steps to include in your Teams Migration";
                    moduleHeader = "File system to Teams";
                    this.ModuleDescription = "FileSystem to Teams migration is so easy with Cyrenex";
                    break;
                case MigrationModule.FileSystemToTeamsContent:
                    this.WizardName = @"Teams Wizard";
                    this.WizardDescription = $@"{this.AlternateIndexCount} steps to include in your Teams Migration";
                    moduleHeader = "File system to Teams";
                    this.ModuleDescription = "File system to Teams migration is so easy with Cyrenex";
                    break;
                // An unlisted module leaves WizardName, WizardDescription, ModuleHeader and
                // ModuleDescription null.
                default:
                    break;
            }
        }

        /// <summary>
        /// Publishes the request but does not change CurrentStep. Example: on a short-constructor
        /// instance, a step with StepNumber 3 sends ScreenNumber 3, the parent id as ViewModelId,
        /// IsScreenNumberZigzag false and the step's TeamScreenName.
        /// </summary>
        public void WizardStepSelected(WizardStep wizardStep)
        {
            _eventAggregator.PublishOnUIThread(new NavigationMessage { ScreenNumber = wizardStep.StepNumber, ViewModelId = this._isTeamsModule ? ((CyrenexBaseConfig)this._migrationConfig).Id : _parentId, IsScreenNumberZigzag = this._isScreenNumberZigzag, ScreenName = wizardStep.TeamScreenName});

        }
    }
}
