/*
 * Dialog view model that collects a property name and hands it back to the view model that opened
 * it. On save, the name and the parent's id are wrapped in an AddPropertyMessage and passed to
 * Proceed.
 */
namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    using Cyrenex.SPMigrator.Helper.Common;
    using SKModels;
    using System;

    public class AddPropertyDialogViewModel : DialogBase
    {
        #region Properties

        private string property;
        /// <summary>
        /// Gets or sets the name of the property to add
        /// </summary>
        public string Property
        {
            get
            {
                return this.property;
            }

            set
            {
                this.property = value;
                this.NotifyOfPropertyChange(() => Property);
            }
        }
        #endregion

        public AddPropertyDialogViewModel(Guid parentVmId)
        {
            Property = string.Empty;
            // The parent id travels in the message so the receiver can match it to its own view
            // model.
            ParentViewModelId = parentVmId;
        }

        /// <summary>
        /// An empty name means Proceed is never called and no message is sent.
        /// </summary>
        public void Save()
        {
            if (!string.IsNullOrEmpty(Property))
            {
                AddPropertyMessage addPropertyMessage = new AddPropertyMessage
                {
                    Property = Property,
                    ViewModelId = ParentViewModelId
                };
                Proceed(addPropertyMessage);
            }
        }
    }
}
