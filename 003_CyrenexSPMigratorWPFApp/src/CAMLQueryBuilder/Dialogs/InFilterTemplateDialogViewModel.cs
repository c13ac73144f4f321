using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Dialogs
{
    /// <summary>
    /// Collects the values of an In filter, one box a value. Publish returns the non-empty values,
    /// trimmed and each once, as the dialog's data; Close returns none.
    /// </summary>
    public class InFilterTemplateDialogViewModel : DialogBase
    {
        private BindableCollection<InFilterValue> selectedFields;
        private bool draggingStarted;

        public BindableCollection<InFilterValue> SelectedFields
        {
            get { return selectedFields; }
            set { selectedFields = value; NotifyOfPropertyChange(() => SelectedFields); }
        }

        /// <summary>The value boxes are disabled while a value is dragged.</summary>
        public bool DraggingStarted
        {
            get { return draggingStarted; }
            set { draggingStarted = value; NotifyOfPropertyChange(() => DraggingStarted); }
        }

        /// <param name="values">The filter's current values; the dialog starts with them, or with one empty box.</param>
        public InFilterTemplateDialogViewModel(IEnumerable<object> values)
        {
            SelectedFields = new BindableCollection<InFilterValue>((values ?? Enumerable.Empty<object>())
                .Select(v => new InFilterValue { Value = v?.ToString() }));
            if (SelectedFields.Count == 0)
                AddItemField();
        }

        public void AddItemField()
        {
            SelectedFields.Add(new InFilterValue());
        }

        public void PublishSelectedValues()
        {
            var values = SelectedFields.Select(f => f.Value?.Trim()).Where(v => !string.IsNullOrEmpty(v)).Distinct().Cast<object>().ToList();
            Proceed(values);
        }
    }
}
