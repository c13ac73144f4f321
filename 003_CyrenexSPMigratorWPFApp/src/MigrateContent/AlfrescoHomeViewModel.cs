/*
 * Lets the user open the Alfresco migration tab. Opening publishes an
 * OpenAlfrescoMigrationTabMessage on the UI thread that carries this view model's ViewModelId, so
 * whoever handles the message can tell which screen asked.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using System;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public class AlfrescoHomeViewModel : Screen
    {
        private IEventAggregator _eventAggregator;

        public Guid ViewModelId { get; set; }

        public override string DisplayName
        {
            get
            {
                return @"Alfresco to SharePoint";
            }
        }

        public AlfrescoHomeViewModel(IEventAggregator eventAggregator)
        {
            this._eventAggregator = eventAggregator;
            // Each instance gets a fresh Guid here, so messages from two instances of this screen
            // never share an id.
            this.ViewModelId = Guid.NewGuid();
        }

        public void OpenAlfrescoToTeamsSharePoint(bool canOpenContent)
        {
            // When false, nothing is published and no property change is raised.
            if (canOpenContent)
            {
                this._eventAggregator.PublishOnUIThread(new OpenAlfrescoMigrationTabMessage
                {
                    ViewModelId = ViewModelId,
                    MigrationTabItem = canOpenContent ? MigrationModule.Alfresco : MigrationModule.AlfrescoTeamsSharepoint
                });

                // DisplayName is a constant, so this only raises the change notification again;
                // the title text stays the same.
                NotifyOfPropertyChange(() => DisplayName);
            }                        
        }
    }
}
