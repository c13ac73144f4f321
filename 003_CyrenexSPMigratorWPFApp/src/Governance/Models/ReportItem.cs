/*
 * A bindable entry for one report, with an ID, image, title, description, view text, report
 * module, the screen that shows it and a menu-open flag. Title, Description, ViewText,
 * ReportModule, Screen and IsMenuOpened raise change notification through PropertyChangedBase on
 * every set; ID and ImageSource are plain auto-properties and raise none.
 */
using Cyrenex.SPMigrator.SKModels.Governance;
using System;
using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models
{
    public class ReportItem : PropertyChangedBase
    {
        public Guid ID
        {
            get;
            set;
        }

        /// <summary>
        /// ImageSource raises no notification, so replacing it after the view has bound won't
        /// refresh the displayed image.
        /// </summary>
        public System.Windows.Media.ImageSource ImageSource
        {
            get;
            set;
        }

        public String Title
        {
            get => title;
            // The field is stored before notifying, so bound views reading Title in the handler
            // get the new text.
            set
            {
                title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }
        private string title;

        public String Description
        {
            get => description;
            set
            {
                description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }
        private string description;

        public String ViewText
        {
            get => viewText;
            set
            {
                viewText = value;
                NotifyOfPropertyChange(() => ViewText);
            }
        }
        private string viewText;

        /// <summary>
        /// Report Module
        /// </summary>
        public ReportModule ReportModule
        {
            get
            {
                return reportModule;
            }
            set
            {
                reportModule = value;
                NotifyOfPropertyChange(() => ReportModule);
            }
        }
        private ReportModule reportModule;

        public Screen Screen
        {
            // The setter is declared before the getter here; the order of accessors has no effect
            // on behavior.
            set
            {
                screen = value;
                NotifyOfPropertyChange(() => Screen);
            }
            get
            {
                return screen;
            }
        }
        private Screen screen;

        /// <summary>
        /// The notification on every set lets a bound menu open or close when the flag changes from
        /// code.
        /// </summary>
        public bool IsMenuOpened
        {
            get
            {
                return isMenuOpened;
            }
            set
            {
                isMenuOpened = value;
                NotifyOfPropertyChange(() => IsMenuOpened);
            }
        }
        private bool isMenuOpened;
    }
}
