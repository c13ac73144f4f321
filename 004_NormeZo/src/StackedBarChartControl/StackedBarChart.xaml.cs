/*
 * Draws a stacked bar chart onto a canvas: one bar per StackedLegend, built from its LegendItems
 * segments, with dashed max and half-max guide lines, x-axis ticks with names or colour swatches,
 * and a custom tooltip callout. Data comes either from the bindable ItemsSource or from the Items
 * setter, and every change, collection event or size change leads to a full redraw through Draw.
 * Each redraw clears the canvas and the extra grid panels, then rebuilds the axes, scale, bars and
 * labels in a fixed order, because later steps read fields such as _xaxisLine, _maxYaxisValue and
 * _maxBarWidth that earlier steps set. Bars are tracked in LegendDictionary so the mouse handlers
 * can find the data behind the hovered panel.
 */
using NormeZo.Models.Charts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NormeZo.StackedBarChartControl
{
    public partial class StackedBarChart : UserControl
    {
        /// <summary>
        /// Sends every new value, including one that arrives through a binding, through the CLR
        /// setter so that redrawing and collection subscription happen there; only the old
        /// collection's handler is detached here.
        /// </summary>
        protected static void ItemsSourceChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ObservableCollection<StackedLegend> oldSource)
                oldSource.CollectionChanged -= (sender as StackedBarChart).ItemsSource_CollectionChanged;
            (sender as StackedBarChart).ItemsSource = (ObservableCollection<StackedLegend>)e.NewValue;
        }

        public static DependencyProperty ShowColorinXAxisProperty = DependencyProperty.Register("ShowColorinXAxis", typeof(bool), typeof(StackedBarChart));

        public static readonly DependencyProperty XAxisNameProperty = DependencyProperty.Register("XAxisName", typeof(string), typeof(StackedBarChart));

        public static readonly DependencyProperty YAxisNameProperty = DependencyProperty.Register("YAxisName", typeof(string), typeof(StackedBarChart));

        public static readonly DependencyProperty ShowValueOnProperty = DependencyProperty.Register("ShowValueOn", typeof(ShowValueOn), typeof(StackedBarChart));
        /// <summary>
        /// Defaults to 2000 and caps both tooltip text elements and the width of the callout shape
        /// drawn in PrepareTooltip.
        /// </summary>
        public static readonly DependencyProperty TooltipMaxWidthProperty = DependencyProperty.Register("TooltipMaxWidth", typeof(int), typeof(StackedBarChart), new PropertyMetadata(2000));

        /// <summary>
        /// Binds two-way by default, so a binding on ItemsSource needs no explicit Mode.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<StackedLegend>), typeof(StackedBarChart), new FrameworkPropertyMetadata()
        {
            PropertyChangedCallback = new PropertyChangedCallback(ItemsSourceChangedCallBack),
            BindsTwoWayByDefault = true
        });

        public static readonly DependencyProperty LegendItemColorLabelsProperty = DependencyProperty.Register("LegendItemColorLabels", typeof(List<LegendItem>), typeof(StackedBarChart));
        /// <summary>
        /// Backing store for Items when no ItemsSource is set; it is ignored while
        /// IsDataSourceBinded is true.
        /// </summary>
        private ObservableCollection<StackedLegend> _items;
        bool _isDataSourceBinded = false;
        /// <summary>
        /// Maps each bar's StackPanel to its data so the mouse handlers can look up the tooltip
        /// content for the panel that raised the event.
        /// </summary>
        readonly Dictionary<StackPanel, StackedLegend> LegendDictionary = new Dictionary<StackPanel, StackedLegend>();
        /// <summary>
        /// Name panels added to mainGrid rather than the canvas, kept so ClearLegendsData can
        /// remove them before the next draw.
        /// </summary>
        readonly List<StackPanel> _legendNamePanels = new List<StackPanel>();

        const double _vertLineHorizontalMargin = 10;
        const double _legendsHorizontalMargin = 20;
        /// <summary>
        /// Y position of the dashed max line; bar heights are scaled to the distance between this
        /// line and the x axis.
        /// </summary>
        const double _maxValueTopMargin = 30;

        /// <summary>
        /// Top of the y scale, set by SetMaxValue on every draw; the max label shows it and the avg
        /// label shows half of it.
        /// </summary>
        private Double _maxYaxisValue;
        /// <summary>
        /// Width of every bar, set by SetLegendMaxWidth and capped at 160; a value of 0 or less
        /// means no bars are drawn.
        /// </summary>
        Double _maxBarWidth;
        Line _yaxisLine;
        Line _yaxisMaxLine;
        Line _yaxisAvgLine;
        Line _xaxisLine;
        /// <summary>
        /// Horizontal slot per item, rounded up; bar positions and tick positions both step by this
        /// amount.
        /// </summary>
        double _horizontalItemWidth;
        /// <summary>
        /// Max width of the y-axis value labels; longer numbers are trimmed with an ellipsis and
        /// shown in full in the tooltip.
        /// </summary>
        const double _yAxisTextWidth = 35;

        /// <summary>
        /// Creates new Instance of <see cref="StackedBarChart"/>.
        /// </summary>
        public StackedBarChart()
        {
            InitializeComponent();
        }
        public bool ShowColorinXAxis
        {
            get { return (bool)GetValue(ShowColorinXAxisProperty); }
            set { SetValue(ShowColorinXAxisProperty, value); }
        }
        public string XAxisName
        {
            // A null value reads as an empty string, so the axis title TextBlock never gets null
            // text.
            get { return GetValue(XAxisNameProperty) == null ? string.Empty : GetValue(XAxisNameProperty).ToString(); }
            set { SetValue(XAxisNameProperty, value); }
        }

        public string YAxisName
        {
            get { return GetValue(YAxisNameProperty) == null ? string.Empty : GetValue(YAxisNameProperty).ToString(); }
            set { SetValue(YAxisNameProperty, value); }
        }

        public ShowValueOn ShowValueOn
        {
            get { return (ShowValueOn)GetValue(ShowValueOnProperty); }
            set { SetValue(ShowValueOnProperty, value); }
        }
        /// <summary>
        /// Maximum width of the tooltip.
        /// </summary>
        public int TooltipMaxWidth
        {
            get { return (int)GetValue(TooltipMaxWidthProperty); }
            set { SetValue(TooltipMaxWidthProperty, value); }
        }

        /// <summary>
        ///  Gets or sets a collection used to generate the content of the <see cref="StackedBarChart"/>.
        /// </summary>
        public ObservableCollection<StackedLegend> ItemsSource
        {
            get { return (ObservableCollection<StackedLegend>)GetValue(ItemsSourceProperty); }
            set
            {
                SetValue(ItemsSourceProperty, value);
                // The mode flag is set before Refresh so that Items, which Draw reads, already
                // returns the new collection.
                IsDataSourceBinded = value != null;
                Refresh();
                if (ItemsSource != null)
                {
                    // Removing before adding keeps the handler attached only once when the same
                    // collection is assigned again.
                    ItemsSource.CollectionChanged -= ItemsSource_CollectionChanged;
                    ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;
                }
            }
        }

        /// <summary>
        ///  Gets or sets a collection used to generate the Legends of the <see cref="StackedBarChart"/>.
        /// </summary>
        public List<LegendItem> LegendItemColorLabels
        {
            get { return (List<LegendItem>)GetValue(LegendItemColorLabelsProperty); }
            set { SetValue(LegendItemColorLabelsProperty, value); }
        }

        /// <summary>
        /// Returns true if the data source for stacked bars is set as bind.
        /// </summary>
        public bool IsDataSourceBinded
        {
            get => _isDataSourceBinded; private set => _isDataSourceBinded = value;
        }

        /// <summary>
        /// The collection the chart draws: ItemsSource while bound, otherwise the locally set
        /// _items.
        /// </summary>
        public ObservableCollection<StackedLegend> Items
        {
            get
            {
                if (IsDataSourceBinded)
                {
                    return ItemsSource;
                }
                else
                {
                    return _items;
                }
            }
            set
            {
                // Compares by reference, so assigning the same collection instance again does not
                // trigger a redraw.
                if (_items == value) return;

                if (IsDataSourceBinded)
                {
                    // Once ItemsSource is non-null the local Items setter is refused; only a
                    // reference change reaches this check.
                    throw new Exception("Control is in DataSource mode.");
                }

                _items = value;

                Draw();
            }
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        private void SetAxisNames()
        {
            // The x-axis title gets a top margin of 25 when colour swatches are shown and 90 when
            // rotated names are shown under the ticks.
            var xAxisName = CreateTextBlock(XAxisName, FontWeights.SemiBold, HorizontalAlignment.Center, VerticalAlignment.Bottom, new Thickness(0, ShowColorinXAxis ? 25 : 90, 0, 0));
            mainGrid.Children.Add(xAxisName);
            Grid.SetRow(xAxisName, 2);
            Grid.SetColumnSpan(xAxisName, 3);

            var yAxisName = CreateTextBlock(YAxisName, FontWeights.SemiBold, HorizontalAlignment.Left, VerticalAlignment.Center, new Thickness(0, 0, 45, 0));
            // Rotating by -90 with a LayoutTransform makes the title read bottom to top and also
            // swaps its measured width and height in the layout.
            yAxisName.LayoutTransform = new RotateTransform { Angle = -90 };
            mainGrid.Children.Add(yAxisName);
            Grid.SetColumn(yAxisName, 0);
            Grid.SetRow(yAxisName, 0);
            Grid.SetRowSpan(yAxisName, 3);
        }

        /// <summary>
        /// Any argument left null falls back to Normal weight, Stretch alignment or a zero margin.
        /// </summary>
        private TextBlock CreateTextBlock(string text, FontWeight? fontWeight = null, HorizontalAlignment? horizontalAlignment = null, VerticalAlignment? verticalAlignment = null, Thickness? thickness = null)
        {
            return new TextBlock
            {
                Text = text,
                FontWeight = fontWeight == null ? FontWeights.Normal : fontWeight.GetValueOrDefault(),
                HorizontalAlignment = horizontalAlignment == null ? HorizontalAlignment.Stretch : horizontalAlignment.GetValueOrDefault(),
                VerticalAlignment = verticalAlignment == null ? VerticalAlignment.Stretch : verticalAlignment.GetValueOrDefault(),
                Margin = thickness == null ? new Thickness(0, 0, 0, 0) : thickness.GetValueOrDefault()
            };
        }

        /// <summary>
        /// Order matters: the axes and SetMaxValue must run before the guide lines and bars, and
        /// DrawLegends must run before the tick labels because it sets _maxBarWidth and
        /// _horizontalItemWidth.
        /// </summary>
        private void Draw()
        {
            if (Items != null)
            {
                ClearLegendsData();
                DrawXandYaxisLines();
                DrawYaxisMaxMinLines();
                // With no items or a canvas not yet laid out (width 0) only the axes and guide
                // lines are drawn; SizeChanged_ redraws once a width exists.
                if (Items.Count > 0 && cnvMain.ActualWidth > 0)
                {
                    DrawLegends();
                    DrawXaxisLegendNames();
                }
            }
        }

        private void ClearLegendsData()
        {
            if (cnvMain != null)
            {
                // The canvas is empty only before the first drawing, since every draw adds axis
                // lines, so the axis titles are added to mainGrid once and not on later redraws.
                if (cnvMain.Children.Count == 0)
                    SetAxisNames();
                cnvMain.Children.Clear();
                ClearLegendDictionary();
                foreach (var panel in _legendNamePanels)
                    mainGrid.Children.Remove(panel);
                _legendNamePanels.Clear();
            }
        }

        private void DrawXaxisLegendNames()
        {
            // The null-conditional makes the comparison false when Items is null, so the loop
            // simply does not run.
            for (int i = 0; i < Items?.Count; i++)
            {
                var l = DrawLegendCenterLine(_horizontalItemWidth, i);

                DrawXaxisLegendNames(i, l);
            }
        }

        private Line DrawLegendCenterLine(double HorItemWidth, int i)
        {
            // Uses the same spacing formula as DrawLegends plus half a bar width, so each 5-pixel
            // tick sits under the bar's centre; with slot 130, bar width 120 and i = 2 it gives
            // 260 + 10 + 60 + 20 + 20 + 10 = 380.
            Line l = new Line() { X1 = (HorItemWidth * i) + _vertLineHorizontalMargin + ((1 * _maxBarWidth) / 2) + (i == 0 ? 0 : 10 * i) + _legendsHorizontalMargin + i * 5 };
            l.X2 = l.X1;
            l.Y1 = _xaxisLine.Y1;
            l.Y2 = l.Y1 + 5;
            _ = cnvMain.Children.Add(l);
            return l;
        }

        /// <summary>
        /// Under each tick draws either an 8x8 swatch in the item's colour or its name rotated by
        /// -35 degrees, trimmed to about one bar width and shown in full as a tooltip.
        /// </summary>
        private void DrawXaxisLegendNames(int i, Line l)
        {
            if (ShowColorinXAxis)
            {
                var rectangle = new Rectangle
                {
                    Fill = Items[i].Color
                };
                rectangle.Width = rectangle.Height = 8;
                // Subtracting half the width centres the swatch horizontally on the tick.
                Canvas.SetLeft(rectangle, l.X1 - rectangle.Width / 2);
                Canvas.SetTop(rectangle, l.Y2 + 5);
                _ = cnvMain.Children.Add(rectangle);
            }
            else
            {
                TextBlock tbLegendName = new TextBlock()
                {
                    Text = Items[i].Name,
                    MaxWidth = _maxBarWidth + _vertLineHorizontalMargin,
                    ToolTip = Items[i].Name,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                //Rotate text
                tbLegendName.LayoutTransform = new RotateTransform { Angle = -35 };
                // The unrotated text width is measured; a name narrower than half a bar plus 10
                // gets a left margin of half a bar so it starts nearer the tick.
                FormattedText formattedText = GetFormattedText(tbLegendName);
                if (formattedText.Width < _maxBarWidth / 2 + _vertLineHorizontalMargin)
                    tbLegendName.Margin = new Thickness(_maxBarWidth / 2, 0, 0, 0);
                Canvas.SetLeft(tbLegendName, l.X1 - _maxBarWidth / 2 - _legendsHorizontalMargin);
                Canvas.SetTop(tbLegendName, l.Y2 + 5);
                _ = cnvMain.Children.Add(tbLegendName);

                // Each name also adds a StackPanel to grid row 2, recorded in _legendNamePanels so
                // the next ClearLegendsData removes it.
                StackPanel namePanel = new StackPanel()
                {
                    Height = tbLegendName.Width,
                };

                _ = mainGrid.Children.Add(namePanel);
                _legendNamePanels.Add(namePanel);
                Grid.SetRow(namePanel, 2);
            }
        }

        private void SetLegendMaxWidth()
        {
            // Canvas width minus 20 per item, split evenly, minus 10; for width 600 and 4 items:
            // (600 - 80) / 4 - 10 = 120.
            _maxBarWidth = (cnvMain.ActualWidth - Items.Count * _legendsHorizontalMargin) / Items.Count - _vertLineHorizontalMargin;
            // Zero items would give a division by zero, so a non-finite result becomes 0 and no
            // bars are drawn.
            if (double.IsInfinity(_maxBarWidth) || double.IsNaN(_maxBarWidth))
            {
                _maxBarWidth = 0;
            }
            if (_maxBarWidth > 160)
                _maxBarWidth = 160;

            // The same split without the 10 subtracted, rounded up; for the example above, 520 / 4
            // = 130.
            _horizontalItemWidth = Math.Ceiling((cnvMain.ActualWidth - Items.Count * _legendsHorizontalMargin) / Items.Count);
        }

        private void DrawLegends()
        {
            SetLegendMaxWidth();
            // A crowded or narrow canvas can make the width 0 or negative (for example 10 items on
            // 200 pixels gives -10); then no bars are drawn and LegendItemsData is not refreshed.
            if (_maxBarWidth > 0)
            {
                foreach (var item in Items)
                {
                    // The index used for positioning comes from looking the item up by Id in a
                    // list snapshot of Items.
                    int i = Items.ToList().FindIndex(s => s.Id == item.Id);
                    // Slot offset plus 30 plus 10 per gap; DrawLegendCenterLine repeats this
                    // formula, so the two must change together.
                    double horItemWidth = _horizontalItemWidth * i + _legendsHorizontalMargin + _vertLineHorizontalMargin + (i == 0 ? 0 : 10 * i);

                    StackPanel stackPanel;
                    double height;
                    PrepareStackedLegend(item, out stackPanel, out height);

                    AddLegendsToDictionary(stackPanel, item);
                    _ = cnvMain.Children.Add(stackPanel);
                    Canvas.SetLeft(stackPanel, horItemWidth + 5 * i);
                    // Placing the panel's top at axis minus total height makes the stack rest on
                    // the x axis.
                    Canvas.SetTop(stackPanel, _xaxisLine.Y1 - height);
                    ShowLegendItemValue(item, horItemWidth + 5 * i, height);

                }

                // The colour legend list is rebound on each successful draw, so a changed
                // LegendItemColorLabels shows after the next redraw.
                LegendItemsData.ItemsSource = LegendItemColorLabels;
            }
        }

        /// <summary>
        /// Builds one bar as a vertical StackPanel of Borders, one per LegendItems entry in order,
        /// and returns the summed height so the caller can place it on the axis.
        /// </summary>
        private void PrepareStackedLegend(StackedLegend item, out StackPanel stackPanel, out double height)
        {
            stackPanel = new StackPanel();
            height = 0;
            foreach (var bar in item.LegendItems)
            {
                Border border = new Border()
                {
                    BorderThickness = new Thickness(0, 0, 0, 0),
                    BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF4B4B4B"),
                    Width = _maxBarWidth,
                    Height = Math.Abs(_maxYaxisValue == 0 ? 0 : bar.Value * (_xaxisLine.Y1 - _yaxisMaxLine.Y1) / _maxYaxisValue),
                    Background = bar.Color,
                };
                // Legend and All show each segment's value inside it; Convert.ToInt32 rounds to
                // the nearest integer, with .5 going to the even neighbour.
                if (ShowValueOn == ShowValueOn.Legend || ShowValueOn == ShowValueOn.All)
                    border.Child = new TextBlock()
                    {
                        Text = Convert.ToInt32(bar.Value).ToString(),
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF")
                    };
                // The panel height is set from this sum because the caller needs it before any
                // layout pass has run.
                height += border.Height;

                _ = stackPanel.Children.Add(border);

            }
            stackPanel.Height = height;
        }

        /// <summary>
        /// For AboveLegend and All, writes the item's total Value centred over the bar and 5 pixels
        /// above its top.
        /// </summary>
        private void ShowLegendItemValue(StackedLegend item, double BarLeft, double height)
        {
            if (ShowValueOn == ShowValueOn.All || ShowValueOn == ShowValueOn.AboveLegend)
            {
                var valueWrapper = new TextBlock();
                Panel.SetZIndex(valueWrapper, 100);

                valueWrapper.Text = item.Value.ToString();

                var formatedText = new FormattedText(valueWrapper.Text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                                new Typeface(valueWrapper.FontFamily, valueWrapper.FontStyle, valueWrapper.FontWeight, valueWrapper.FontStretch), valueWrapper.FontSize, Brushes.Black);

                // Centring uses the measured text width: bar left plus half the bar width minus
                // half the text width.
                Canvas.SetLeft(valueWrapper, BarLeft + _maxBarWidth / 2 - formatedText.Width / 2);
                Canvas.SetTop(valueWrapper, _xaxisLine.Y1 - height - formatedText.Height - 5);

                _ = cnvMain.Children.Add(valueWrapper);
            }

        }

        private void DrawDefaultLegendValue()
        {
            TextBlock tblVal = new TextBlock()
            {
                Text = "0"
            };
            Canvas.SetLeft(tblVal, _yaxisLine.Y1 - 5);
            Canvas.SetTop(tblVal, _xaxisLine.Y1);
        }

        /// <summary>
        /// The dashed max line is drawn at _maxValueTopMargin and the avg line midway between it
        /// and the x axis, each with its value label to the left.
        /// </summary>
        private void DrawYaxisMaxMinLines()
        {
            _yaxisMaxLine = CreateLine(_vertLineHorizontalMargin, _xaxisLine.X2);
            _yaxisMaxLine.Y1 = _maxValueTopMargin;
            _yaxisMaxLine.Y2 = _yaxisMaxLine.Y1;

            _yaxisAvgLine = CreateLine(_yaxisMaxLine.X1, _yaxisMaxLine.X2);
            // For an axis at 330 the avg line lands at (330 - 30) / 2 + 30 = 180, exactly halfway.
            _yaxisAvgLine.Y1 = (_xaxisLine.Y1 - _yaxisMaxLine.Y1) / 2 + _maxValueTopMargin;
            _yaxisAvgLine.Y2 = _yaxisAvgLine.Y1;
            _ = cnvMain.Children.Add(_yaxisMaxLine);
            _ = cnvMain.Children.Add(_yaxisAvgLine);
            DrawMaxValue(_yaxisMaxLine);
            DrawAvgValue(_yaxisAvgLine);
        }

        /// <summary>
        /// A dash array of {2} draws dashes and gaps each two stroke thicknesses long.
        /// </summary>
        private Line CreateLine(double x1, double x2)
        {
            return new Line
            {
                StrokeDashArray = new System.Windows.Media.DoubleCollection() { 2 },
                X1 = x1,
                X2 = x2
            };
        }

        private void DrawXandYaxisLines()
        {
            // The scale is computed first because the y-axis value labels and bar heights read
            // _maxYaxisValue.
            SetMaxValue();
            _yaxisLine = new Line { X1 = _vertLineHorizontalMargin };
            _yaxisLine.X2 = _yaxisLine.X1;
            _yaxisLine.Y1 = _vertLineHorizontalMargin;
            _yaxisLine.Y2 = cnvMain.ActualHeight;

            // The x axis runs along the bottom edge of the canvas and stops 40 pixels short of the
            // right edge.
            _xaxisLine = new Line { X1 = _vertLineHorizontalMargin, X2 = cnvMain.ActualWidth - 40, Y1 = cnvMain.ActualHeight };
            _xaxisLine.Y2 = _xaxisLine.Y1;

            _ = cnvMain.Children.Add(_yaxisLine);
            _ = cnvMain.Children.Add(_xaxisLine);
            DrawDefaultLegendValue();
        }

        /// <summary>
        /// Finds the largest bar total (sum of segment values) and sets the scale top a little
        /// above it.
        /// </summary>
        private void SetMaxValue()
        {
            _maxYaxisValue = 0;
            var maxBarTotal = 0.0;
            foreach (var item in Items)
            {
                var barTotal = 0.0;
                foreach (var legend in item.LegendItems)
                {
                    barTotal += legend.Value;
                }
                if (barTotal > maxBarTotal)
                    maxBarTotal = barTotal;
            }
            // An even total gets +2, anything else +3: a total of 8 gives 10, 7 gives 10, and 7.5
            // gives 10.5; an empty chart or all-negative totals start from 0 and give 2.
            _maxYaxisValue = maxBarTotal % 2 == 0 ? maxBarTotal + 2 : maxBarTotal + 3;
        }

        private void DrawAvgValue(Line lAvg)
        {
            var tbAvg = new TextBlock
            {
                Text = (_maxYaxisValue / 2).ToString(),
                MaxWidth = _yAxisTextWidth,
                TextTrimming = TextTrimming.CharacterEllipsis,
                ToolTip = (_maxYaxisValue / 2).ToString()
            };
            FormattedText formattedText = GetFormattedText(tbAvg);
            // A negative left places the label outside the canvas in the y-axis text area; the
            // text is vertically centred on the avg line.
            Canvas.SetLeft(tbAvg, -32);
            Canvas.SetTop(tbAvg, lAvg.Y1 - formattedText.Height / 2);
            _ = cnvMain.Children.Add(tbAvg);
        }

        private void DrawMaxValue(Line lMax)
        {
            var tbMax = new TextBlock
            {
                Text = _maxYaxisValue.ToString(),
                MaxWidth = _yAxisTextWidth,
                TextTrimming = TextTrimming.CharacterEllipsis,
                ToolTip = _maxYaxisValue.ToString()
            };
            FormattedText formattedText = GetFormattedText(tbMax);
            // Same placement as the avg label but 3 pixels further left.
            Canvas.SetLeft(tbMax, -35);
            Canvas.SetTop(tbMax, lMax.Y1 - formattedText.Height / 2);
            _ = cnvMain.Children.Add(tbMax);
        }

        /// <summary>
        /// Measures a TextBlock's text with its own font settings, so labels can be centred on
        /// lines before layout has run.
        /// </summary>
        private static FormattedText GetFormattedText(TextBlock textblock)
        {
            return new FormattedText(textblock.Text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                                new Typeface(textblock.FontFamily, textblock.FontStyle, textblock.FontWeight, textblock.FontStretch), textblock.FontSize, Brushes.Black);
        }
        private void ClearLegendDictionary()
        {
            // Handlers are detached from the old panels before the map is cleared, so removed bars
            // no longer point at this control's handlers.
            foreach (var panel in LegendDictionary.Keys)
            {
                panel.MouseEnter -= Path_MouseEnter;
                panel.MouseLeave -= Path_MouseLeave;
                panel.MouseMove -= Path_MouseMove;
            }
            LegendDictionary.Clear();
        }

        private void AddLegendsToDictionary(StackPanel legendPanel, StackedLegend legend)
        {
            // Each draw creates new panels, so keys do not repeat after ClearLegendDictionary has
            // run.
            LegendDictionary.Add(legendPanel, legend);

            legendPanel.MouseEnter += Path_MouseEnter;
            legendPanel.MouseLeave += Path_MouseLeave;
            legendPanel.MouseMove += Path_MouseMove;
        }

        /// <summary>
        /// Redoing the callout layout on each move makes the tooltip follow the pointer; marking
        /// the event handled stops it from bubbling to parents.
        /// </summary>
        private void Path_MouseMove(object sender, MouseEventArgs e)
        {
            PrepareTooltip(sender as StackPanel);
            e.Handled = true;
        }

        private void PrepareTooltip(StackPanel stackPanel)
        {
            // Sizes the popup from whichever element Path_MouseEnter filled: the single-text block
            // when it has text, otherwise the list.
            tooltipPopup.Width = !string.IsNullOrEmpty(popupTooltip.Text) ? popupTooltip.ActualWidth : popupTooltips.ActualWidth;
            tooltipPopup.Height = !string.IsNullOrEmpty(popupTooltip.Text) ? popupTooltip.ActualHeight : popupTooltips.ActualHeight;
            // When either size is 0 or equals _vertLineHorizontalMargin the callout shape is
            // cleared instead of drawn.
            if (tooltipPopup.Width != 0 && tooltipPopup.Height != 0 && tooltipPopup.Width != _vertLineHorizontalMargin && tooltipPopup.Height != _vertLineHorizontalMargin)
            {
                // The callout is 25 wider than the content, capped at TooltipMaxWidth plus 25;
                // content 200 wide gives 225.
                int width = (int)tooltipPopup.Width + 25 < TooltipMaxWidth + 25 ? (int)tooltipPopup.Width + 25 : TooltipMaxWidth + 25;
                int height = (int)tooltipPopup.Height + 10;
                container.Data = GetPath(width, height);
                container.Fill = Brushes.Black;
                Point relativePoint = Mouse.GetPosition(this);
                Point mousePointInPath = Mouse.GetPosition(stackPanel);
                // Centres the popup horizontally on the pointer and sets its top from the pointer
                // position, the pointer's height inside the bar, the bar height and the popup
                // height, minus a fixed offset.
                tooltipPopup.Margin = new Thickness(relativePoint.X - tooltipPopup.ActualWidth / 2, relativePoint.Y + mousePointInPath.Y - (stackPanel.ActualHeight + tooltipPopup.ActualHeight + 80 + 65), 0, 0);
            }
            else
            {
                // With no usable size the popup keeps its visibility but shows no callout
                // background.
                container.Data = null;
            }
        }

        private void Path_MouseLeave(object sender, MouseEventArgs e)
        {
            tooltipPopup.Visibility = Visibility.Hidden;
            e.Handled = true;
        }

        /// <summary>
        /// Shows the popup and fills it from the hovered bar's data, then sizes and positions it at
        /// once so it appears without waiting for a mouse move.
        /// </summary>
        private void Path_MouseEnter(object sender, MouseEventArgs e)
        {
            tooltipPopup.Visibility = Visibility.Visible;

            popupTooltip.Inlines.Clear();
            popupTooltip.MaxWidth = TooltipMaxWidth;
            popupTooltips.MaxWidth = TooltipMaxWidth;
            StackedLegend legend = LegendDictionary[sender as StackPanel];
            // A non-empty Tooltip string takes precedence; otherwise the single-text block is
            // hidden and emptied so PrepareTooltip measures the Tooltips list instead.
            if (!string.IsNullOrEmpty(legend.Tooltip))
            {
                popupTooltip.Visibility = Visibility.Visible;
                popupTooltip.Text = legend.Tooltip;
                popupTooltips.ItemsSource = null;
            }
            else
            {
                popupTooltip.Visibility = Visibility.Hidden;
                popupTooltip.Text = string.Empty;
                popupTooltips.ItemsSource = legend.Tooltips;
            }
            PrepareTooltip(sender as StackPanel);
        }

        /// <summary>
        /// Builds a closed outline: a rectangle width - 20 wide and height - 5 tall with a 20-wide,
        /// 10-deep downward notch at its bottom centre that points at the bar.
        /// </summary>
        private Geometry GetPath(int width, int height)
        {
            var waistWidth = width - 20;
            int half = waistWidth / 2 - 10;
            int heighth = height - 5;
            string path = "";
            // For width 225 and height 60: waist 205, half 92 (integer division), and the notch
            // runs (92,55), (102,65), (112,55).
            path = $"M {half},{heighth} L{half + 10},{heighth + 10} L{half + 20},{heighth} L{waistWidth},{heighth} L{waistWidth},0 L0,0 L0,{heighth} L{half},{heighth}";

            return Geometry.Parse(path);
        }

        /// <summary>
        /// Refreshes the chart.
        /// </summary>
        public void Refresh()
        {
            Draw();
        }

        /// <summary>
        /// The layout depends on the canvas's actual size, so any size change triggers a full
        /// redraw.
        /// </summary>
        private void SizeChanged_(object sender, SizeChangedEventArgs e)
        {
            Draw();
        }
    }

}
