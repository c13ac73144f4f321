using System.ComponentModel;

namespace NormeZo.ChartControls.Helpers
{
    /// <summary>
    /// A chart value that tells the chart when it changes, so the chart redraws without the
    /// collection being replaced.
    /// </summary>
    public class ObservableValue : INotifyPropertyChanged
    {
        private decimal _value;

        public ObservableValue()
        {
        }

        public ObservableValue(decimal value)
        {
            _value = value;
        }

        public decimal Value
        {
            get { return _value; }
            set
            {
                // Assigning the current value again raises nothing.
                if (_value != value)
                {
                    _value = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
