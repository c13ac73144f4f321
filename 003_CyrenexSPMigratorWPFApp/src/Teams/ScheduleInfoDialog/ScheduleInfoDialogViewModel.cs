/*
 * Holds the title and message shown by the schedule information dialog; the constructor sets both,
 * and each setter raises a change notification so bound text refreshes.
 */
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;

namespace Cyrenex.SPMigrator.WPF.App.Teams.ScheduleInfoDialog
{
    public class ScheduleInfoDialogViewModel : MetroDialogViewModel
    {
        string title;
        string message;

        public string Title { get => title; set { title = value; NotifyOfPropertyChange(() => Title); } }
        public string Message { get => message; set { message = value; NotifyOfPropertyChange(() => Message); } }

        public ScheduleInfoDialogViewModel(string title, string message)
        {
            Title = title;
            Message = message;
        }
    }
}
