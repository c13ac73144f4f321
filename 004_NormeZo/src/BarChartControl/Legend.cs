using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace NormeZo.BarChartControl
{
    [DefaultEvent("IsVisibleChanged")
        , DefaultProperty("LegendType")]
    public class Legend : DependencyObject
        , INotifyPropertyChanged
    {
        private object _legend;
        private Brush _color;
        private string _displayName = string.Empty;
        /// <summary>
        /// New legends start visible, so their series is drawn until a listener hears IsVisible go
        /// false.
        /// </summary>
        private bool _isVisible = true;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Legend()
        {

        }

        /// <summary>
        /// Represent the legend name. It decides what this
        /// legend actually represent.
        /// </summary>
        public object LegendType
        {
            get { return _legend; }
            set { _legend = value; Notify("LegendType"); Notify("DisplayName"); }
        }

        /// <summary>
        /// Legend name
        /// </summary>
        public string DisplayName
        {
            get
            {
                // A null or empty stored name falls back to LegendType's text, or to an empty
                // string when LegendType is null, so this getter never returns null.
                if (string.IsNullOrEmpty(_displayName))
                {
                    if (LegendType == null)
                        return string.Empty;
                    else
                        return LegendType.ToString();
                }
                else
                {
                    return _displayName;
                }
            }
            set
            {
                _displayName = value;
                Notify("DisplayName");
            }
        }

        /// <summary>
        /// Color of the element in graph for which this
        /// legend has been created.
        /// </summary>
        public Brush Color
        {
            get { return _color; }
            set { _color = value; Notify("Color"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether corresponding
        /// chart type will be visible on the canvas.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Unlike the other setters, this raises PropertyChanged only on a real change, so
                // assigning the current value again sends nothing.
                if (_isVisible != value)
                {
                    _isVisible = value;
                    Notify("IsVisible");
                    RoutedEventHandler handler = IsVisibleChanged;
                    if (handler != null)
                        handler(this, new RoutedEventArgs());
                }
            }
        }

        /// <summary>
        /// The chart finds a bar's position by Id, so each new legend gets its own.
        /// </summary>
        public System.Guid Id { get; set; } = System.Guid.NewGuid();

        /// <summary>
        /// Name written under the bar.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Height of the bar.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Single tooltip text; when empty, Tooltips is shown instead.
        /// </summary>
        public string Tooltip { get; set; }

        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> Tooltips { get; set; }

        public event RoutedEventHandler IsVisibleChanged;

        /// <summary>
        /// PropertyChangedEventHandler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string property)
        {
            // With no subscribers, a change is stored and nothing is raised.
            if(PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
