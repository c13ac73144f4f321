/*
 * Opens a properties dialog on this screen for the site items, groups and files its explorers
 * announce through the event aggregator. Every screen receives these messages, so each handler
 * first drops a null message, one without its object, or one whose ViewModelId names another
 * screen. Each handler then builds its dialog view model, awaits its property loading, and only
 * then shows it as a modal popup over this screen; any failure along the way is logged.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.PropertiesDialogs.ContentTypePropertiesDialog;
using Cyrenex.SPMigrator.WPF.App.PropertiesDialogs.FileDetailsDialog;
using Cyrenex.SPMigrator.WPF.App.PropertiesDialogs.GroupPropertyDialog;
using Cyrenex.SPMigrator.WPF.App.PropertiesDialogs.SiteItemDetailsDialog;
using System;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// The properties dialogs a migration screen shows over itself when one of its explorers
    /// (ViewModelId) asks: a site item's (a content type's has its own dialog), a group's with its
    /// members, and a file's details. Each dialog's rows are read before it is shown.
    /// </summary>
    public partial class MigrationBaseScreen : IHandle<ShowSiteItemPropertiesMessage>, IHandle<ShowGroupPropertiesMessage>, IHandle<FilePropertiesMessage>
    {
        public async void Handle(ShowSiteItemPropertiesMessage message)
        {
            // The id test keeps one click from opening a dialog on every open migration screen.
            if (message?.Item == null || message.ViewModelId != ViewModelId)
                return;
            // An async void handler has no task to carry an exception, so every failure is caught
            // and logged here instead.
            try
            {
                // The content type test comes first, so an item matching both it and Resource gets
                // the content type dialog.
                if (message.Item is SKContentTypeBase contentType)
                {
                    var dialog = new ContentTypePropertiesDialogViewModel(contentType);
                    await dialog.PreparingProperties();
                    // Shown only after the properties are awaited, so the popup never opens with
                    // empty rows.
                    await DialogManager.ShowModalPopup(dialog, this);
                }
                else if (message.Item is Resource list)
                {
                    // A list or library of a site explorer: its properties are read from its site.
                    var dialog = new SiteItemDetailsDialogViewModel(message.ObjectType, ViewModelId, MigrationBaseFactory);
                    // Reads the list's properties by its site URL and ID through the message's
                    // connection, not from the item object itself.
                    await dialog.LoadProperties(message.Connection, list.SiteUrl, list.ID);
                    await DialogManager.ShowModalPopup(dialog, this);
                }
                else
                {
                    var dialog = new SiteItemDetailsDialogViewModel(message.Item, message.ObjectType, ViewModelId, MigrationBaseFactory);
                    await dialog.PreparingProperties();
                    await DialogManager.ShowModalPopup(dialog, this);
                }
            }
            catch (Exception ex)
            {
                // With no logger set, the failure is dropped without a trace.
                MigrationConfig.Logger?.LogException(ex);
            }
        }

        public async void Handle(ShowGroupPropertiesMessage message)
        {
            if (message?.SKGroup == null || message.ViewModelId != ViewModelId)
                return;
            try
            {
                var dialog = new GroupPropertyDialogViewModel(message.SKGroup);
                await dialog.PreparingProperties();
                await DialogManager.ShowModalPopup(dialog, this);
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger?.LogException(ex);
            }
        }

        public async void Handle(FilePropertiesMessage message)
        {
            if (message?.File == null || message.ViewModelId != ViewModelId)
                return;
            try
            {
                var dialog = new FileDetailsDialogViewModel(message.File, ViewModelId);
                await dialog.PreparingProperties();
                await DialogManager.ShowModalPopup(dialog, this);
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger?.LogException(ex);
            }
        }
    }
}
