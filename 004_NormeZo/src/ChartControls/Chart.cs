using NormeZo.ChartControls.Contracts;
using NormeZo.ChartControls.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NormeZo.ChartControls
{
    /// <summary>
    /// Base of the charts that draw a <see cref="SeriesCollection"/>. It lays out the plot area,
    /// the legend under it and the tooltip, redraws when the series or their values change, and
    /// runs DataClickCommand with the <see cref="ChartPoint"/> clicked.
    /// </summary>
    public abstract class Chart : UserControl
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register("Series", typeof(SeriesCollection), typeof(Chart), new PropertyMetadata(null, SeriesChangedCallBack));
        public static readonly DependencyProperty DataClickCommandProperty = DependencyProperty.Register("DataClickCommand", typeof(ICommand), typeof(Chart));
        public static readonly DependencyProperty DataTooltipProperty = DependencyProperty.Register("DataTooltip", typeof(IChartTooltip), typeof(Chart));

        /// <summary>
        /// Colours given to the series by their position in the collection, starting over after
        /// the last.
        /// </summary>
        private static readonly Brush[] Palette = new[] { "#2195F2", "#F34336", "#FEC007", "#607D8A", "#4CAF50", "#9C27B0", "#FF5722", "#00BCD4", "#795548", "#CDDC39" }
            .Select(code =>
            {
                var brush = (Brush)new BrushConverter().ConvertFromString(code);
                brush.Freeze();
                return brush;
            }).ToArray();

        private readonly WrapPanel _legendPanel = new WrapPanel() { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 5, 0, 0) };
        private readonly Canvas _tooltipLayer = new Canvas() { IsHitTestVisible = false };
        private readonly ContentControl _tooltipContent = new ContentControl() { Foreground = Brushes.White };
        private readonly Border _tooltipBorder;
        /// <summary>
        /// Collections and values listened to, so they can be let go when the series change.
        /// </summary>
        private readonly List<object> _watched = new List<object>();

        /// <summary>
        /// Canvas the derived chart draws on; it is cleared before each draw.
        /// </summary>
        protected readonly Canvas PlotArea = new Canvas() { ClipToBounds = true, Background = Brushes.Transparent };

        protected Chart()
        {
            _tooltipBorder = new Border()
            {
                Background = new SolidColorBrush(Color.FromArgb(0xDD, 0, 0, 0)),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(8, 4, 8, 4),
                Child = _tooltipContent,
                Visibility = Visibility.Collapsed
            };
            _tooltipLayer.Children.Add(_tooltipBorder);

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.Children.Add(PlotArea);
            Grid.SetRow(_legendPanel, 1);
            grid.Children.Add(_legendPanel);
            Grid.SetRowSpan(_tooltipLayer, 2);
            Panel.SetZIndex(_tooltipLayer, 1000);
            grid.Children.Add(_tooltipLayer);
            Content = grid;

            PlotArea.SizeChanged += (sender, e) => Redraw();
        }

        /// <summary>
        /// Series drawn by the chart.
        /// </summary>
        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        /// <summary>
        /// Run with the clicked <see cref="ChartPoint"/> as its parameter.
        /// </summary>
        public ICommand DataClickCommand
        {
            get { return (ICommand)GetValue(DataClickCommandProperty); }
            set { SetValue(DataClickCommandProperty, value); }
        }

        /// <summary>
        /// Shown as the tooltip after the chart has set its Data; when null the chart writes each
        /// point as "Title: value".
        /// </summary>
        public IChartTooltip DataTooltip
        {
            get { return (IChartTooltip)GetValue(DataTooltipProperty); }
            set { SetValue(DataTooltipProperty, value); }
        }

        /// <summary>
        /// Draws the given series (none of them null) on <see cref="PlotArea"/>, which has a size.
        /// </summary>
        protected abstract void Draw(IList<Series> series);

        protected static void SeriesChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as Chart).OnSeriesChanged();
        }

        /// <summary>
        /// Colour of a series, taken from its position in <see cref="Series"/>.
        /// </summary>
        protected Brush GetBrush(Series series)
        {
            var index = Series?.IndexOf(series) ?? -1;
            return Palette[Math.Max(index, 0) % Palette.Length];
        }

        protected static List<double> GetValues(Series series)
        {
            return series.Values?.GetPlotValues().ToList() ?? new List<double>();
        }

        protected static string FormatValue(double value)
        {
            return value.ToString("0.##", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Adds a drawn slice, column or point to the plot area: hovering it shows the tooltip with
        /// <paramref name="data"/>, clicking it runs DataClickCommand with <paramref name="point"/>.
        /// </summary>
        protected void AddDataElement(FrameworkElement element, ChartPoint point, TooltipData data, TooltipSelectionMode selectionMode)
        {
            element.MouseEnter += (sender, e) => ShowTooltip(data, selectionMode);
            element.MouseMove += (sender, e) => MoveTooltip(e);
            element.MouseLeave += (sender, e) => _tooltipBorder.Visibility = Visibility.Collapsed;
            element.MouseLeftButtonUp += (sender, e) =>
            {
                var command = DataClickCommand;
                if (command != null && command.CanExecute(point))
                {
                    command.Execute(point);
                    e.Handled = true;
                }
            };
            if (DataClickCommand != null) element.Cursor = Cursors.Hand;
            PlotArea.Children.Add(element);
        }

        /// <summary>
        /// Adds a text that ignores the mouse, centred on <paramref name="center"/>.
        /// </summary>
        protected void AddLabel(string text, Point center, Brush foreground)
        {
            var label = new TextBlock() { Text = text, Foreground = foreground, IsHitTestVisible = false };
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(label, center.X - label.DesiredSize.Width / 2);
            Canvas.SetTop(label, center.Y - label.DesiredSize.Height / 2);
            PlotArea.Children.Add(label);
        }

        private void ShowTooltip(TooltipData data, TooltipSelectionMode selectionMode)
        {
            var tooltip = DataTooltip;
            if (tooltip != null)
            {
                tooltip.SelectionMode = selectionMode;
                tooltip.Data = data;
                _tooltipContent.Content = tooltip;
            }
            else
            {
                _tooltipContent.Content = new TextBlock()
                {
                    Text = string.Join(Environment.NewLine, data.Points.Select(p => $"{p.SeriesView.Title}: {FormatValue(p.Value)}"))
                };
            }
            _tooltipBorder.Visibility = Visibility.Visible;
        }

        private void MoveTooltip(MouseEventArgs e)
        {
            // Placed below right of the cursor, or to its left when it would leave the chart.
            var position = e.GetPosition(_tooltipLayer);
            var left = position.X + 12;
            if (left + _tooltipBorder.ActualWidth > ActualWidth)
                left = Math.Max(0, position.X - 12 - _tooltipBorder.ActualWidth);
            var top = position.Y + 12;
            if (top + _tooltipBorder.ActualHeight > ActualHeight)
                top = Math.Max(0, position.Y - 12 - _tooltipBorder.ActualHeight);
            Canvas.SetLeft(_tooltipBorder, left);
            Canvas.SetTop(_tooltipBorder, top);
        }

        private void OnSeriesChanged()
        {
            Watch();
            DrawLegend();
            Redraw();
        }

        /// <summary>
        /// Listens to the series collection, to each series' values and to each value that tells
        /// its changes, after letting go of what was listened to before.
        /// </summary>
        private void Watch()
        {
            foreach (var watched in _watched)
            {
                if (watched is INotifyCollectionChanged collection) collection.CollectionChanged -= Source_CollectionChanged;
                if (watched is INotifyPropertyChanged value) value.PropertyChanged -= Value_PropertyChanged;
            }
            _watched.Clear();

            if (Series == null) return;
            Listen(Series);
            foreach (var series in Series.Where(s => s?.Values != null))
            {
                Listen(series.Values);
                foreach (var value in (IEnumerable)series.Values) Listen(value);
            }
        }

        private void Listen(object source)
        {
            if (source is INotifyCollectionChanged collection) collection.CollectionChanged += Source_CollectionChanged;
            if (source is INotifyPropertyChanged value) value.PropertyChanged += Value_PropertyChanged;
            _watched.Add(source);
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnSeriesChanged();
        }

        private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Redraw();
        }

        private void DrawLegend()
        {
            _legendPanel.Children.Clear();
            if (Series == null) return;
            foreach (var series in Series.Where(s => s != null && !string.IsNullOrEmpty(s.Title)))
            {
                var item = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(5, 2, 5, 2) };
                item.Children.Add(new Rectangle() { Width = 10, Height = 10, Fill = GetBrush(series), VerticalAlignment = VerticalAlignment.Center });
                item.Children.Add(new TextBlock() { Text = series.Title, Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
                _legendPanel.Children.Add(item);
            }
        }

        /// <summary>
        /// Draws the plot again from the current series.
        /// </summary>
        protected void Redraw()
        {
            PlotArea.Children.Clear();
            _tooltipBorder.Visibility = Visibility.Collapsed;
            // Nothing is drawn before the plot area is laid out; its first SizeChanged draws.
            if (Series == null || PlotArea.ActualWidth <= 0 || PlotArea.ActualHeight <= 0) return;
            Draw(Series.Where(s => s != null).ToList());
        }
    }
}
