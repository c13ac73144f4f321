using Caliburn.Micro;
using System.Windows.Media;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Models
{
    /// <summary>
    /// One numbered step of a wizard's header panel (WizardInfoViewModel): its title and text, the
    /// screen it opens (TeamScreenName, the host screen enum's name), and the state the host sets as
    /// the user moves through the steps (active, enabled, completed, and the colour of the line
    /// joining it to the next step). IsLastRecord marks the step drawn without a line after it.
    /// </summary>
    public class WizardStep : PropertyChangedBase
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public int StepNumber { get; set; }

        public string TeamScreenName { get; set; }

        public bool IsLastRecord { get; set; }

        private bool isActive;
        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; NotifyOfPropertyChange(() => IsActive); }
        }

        private bool isEnabled;
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; NotifyOfPropertyChange(() => IsEnabled); }
        }

        private bool isCompleted;
        public bool IsCompleted
        {
            get { return isCompleted; }
            set { isCompleted = value; NotifyOfPropertyChange(() => IsCompleted); }
        }

        private Brush lineBrush = new SolidColorBrush(Colors.Gray);
        public Brush LineBrush
        {
            get { return lineBrush; }
            set { lineBrush = value; NotifyOfPropertyChange(() => LineBrush); }
        }
    }
}
