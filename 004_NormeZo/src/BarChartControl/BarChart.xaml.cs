/*
 * Draws a bar chart of Legend items on the cnvMain canvas, with axis titles, a dashed max line and
 * a dashed half-max line, one bar per item, x-axis ticks with names or color squares, and a
 * balloon tooltip for each bar. Data comes either from the ItemsSource dependency property, whose
 * collection changes trigger a redraw, or from the Items property when it is set directly; Items
 * reads whichever source is active. Draw is the only drawing entry point: it clears the canvas and
 * the tracked grid panels, then draws the axes and guide lines, then the bars and x-axis labels.
 * Geometry computed in earlier steps (axis lines, scale top, bar and slot widths) is kept in
 * fields and read by later steps, so the order inside Draw matters. Each bar is registered in a
 * dictionary so the mouse handlers can build the tooltip from that bar's Legend.
 */
using System;
using System.Collections.Generic;
using NormeZo.Models.Charts;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NormeZo.BarChartControl
{
    /// <summary>
    /// Interaction logic for BarChart.xaml
    /// </summary>
    public partial class BarChart : UserControl
    {
        /// <summary>
        /// Backing field for IsDataSourceBinded; true while a non-null ItemsSource is set.
        /// </summary>
        private bool _isDataSourceBinded = false;
        public static DependencyProperty ShowColorinXAxisProperty = DependencyProperty.Register("ShowColorinXAxis", typeof(bool), typeof(BarChart));
        public static readonly DependencyProperty XAxisNameProperty = DependencyProperty.Register("XAxisName", typeof(string), typeof(BarChart));
        public static readonly DependencyProperty YAxisNameProperty = DependencyProperty.Register("YAxisName", typeof(string), typeof(BarChart));
        public static readonly DependencyProperty ShowValueOnProperty = DependencyProperty.Register("ShowValueOn", typeof(ShowValueOn), typeof(BarChart));
        /// <summary>
        /// The default of 2000 caps the tooltip text width, and PrepareTooltip uses it to cap the
        /// balloon width.
        /// </summary>
        public static readonly DependencyProperty TooltipMaxWidthProperty = DependencyProperty.Register("TooltipMaxWidth", typeof(int), typeof(BarChart), new PropertyMetadata(2000));
        /// <summary>
        /// Two-way by default; every change goes through ItemsSourceChangedCallBack, which forwards
        /// the new value to the CLR setter, so bindings get the same mode switch, redraw and
        /// subscription as direct assignment.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource",
                                         typeof(ObservableCollection<Legend>),
                                         typeof(BarChart),
                                         new FrameworkPropertyMetadata()
                                         {
                                             PropertyChangedCallback = ItemsSourceChangedCallBack,
                                             BindsTwoWayByDefault = true
                                         });

        /// <summary>
        /// Items shown when no ItemsSource is set; assigned only through the Items setter.
        /// </summary>
        private ObservableCollection<Legend> _items;

        public bool ShowColorinXAxis
        {
            get => (bool)GetValue(ShowColorinXAxisProperty);
            set => SetValue(ShowColorinXAxisProperty, value);
        }

        public string XAxisName
        {
            // Returns an empty string when the property is unset, so the axis title TextBlock
            // never gets null.
            get => GetValue(XAxisNameProperty) == null ? string.Empty : GetValue(XAxisNameProperty).ToString();
            set => SetValue(XAxisNameProperty, value);
        }

        public string YAxisName
        {
            get => GetValue(YAxisNameProperty) == null ? string.Empty : GetValue(YAxisNameProperty).ToString();
            set => SetValue(YAxisNameProperty, value);
        }

        public ShowValueOn ShowValueOn
        {
            get => (ShowValueOn)GetValue(ShowValueOnProperty);
            set => SetValue(ShowValueOnProperty, value);
        }

        public int TooltipMaxWidth
        {
            get
            {
                return (int)GetValue(TooltipMaxWidthProperty);
            }

            set
            {
                SetValue(TooltipMaxWidthProperty, value);
            }
        }
        public ObservableCollection<Legend> ItemsSource
        {
            get => (ObservableCollection<Legend>)GetValue(ItemsSourceProperty);
            set
            {
                SetValue(ItemsSourceProperty, value);
                // A non-null source switches Items over to ItemsSource; setting null falls back to
                // _items, which Refresh then draws.
                IsDataSourceBinded = value != null;
                Refresh();
                // The handler is attached once per source and removed from the previous source in
                // the change callback.
                if (ItemsSource != null)
                {
                    ItemsSource.CollectionChanged -= ItemsSource_CollectionChanged;
                    ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;
                }
            }
        }

        protected static void ItemsSourceChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing from the old collection means edits to a replaced collection no longer
            // redraw this chart. The setter then sets the same value again, which does not raise
            // this callback a second time because the value does not change.
            if (e.OldValue is ObservableCollection<Legend> oldSource)
                oldSource.CollectionChanged -= (sender as BarChart).ItemsSource_CollectionChanged;
            (sender as BarChart).ItemsSource = (ObservableCollection<Legend>)e.NewValue;
        }

        /// <summary>
        /// Any add, remove, replace or reset on the bound collection redraws the whole chart;
        /// nothing is updated incrementally.
        /// </summary>
        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        public bool IsDataSourceBinded
        {
            get => _isDataSourceBinded;
            private set => _isDataSourceBinded = value;
        }

        /// <summary>
        /// The data every drawing method reads: ItemsSource in bound mode, otherwise _items.
        /// </summary>
        public ObservableCollection<Legend> Items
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
                // Reference comparison: assigning the same collection again does not redraw, so
                // call Refresh after editing it in place. Setting null passes this check, but Draw
                // does nothing for null, so the earlier drawing stays.
                if (_items != value)
                {
                    // In bound mode direct assignment throws; clear ItemsSource first.
                    if (IsDataSourceBinded)
                    {
                        throw new Exception("Control is in DataSource mode.");
                    }
                    _items = value;
                    Draw();
                }
            }
        }
        /// <summary>
        /// Left offset of both axes, top of the y-axis, and the amount subtracted from each slot to
        /// get the bar width.
        /// </summary>
        private const double VertLineHorMargin = 10;
        /// <summary>
        /// Space reserved per item when dividing the canvas width, and part of the first bar's left
        /// offset.
        /// </summary>
        private const double LegendsHorMargin = 20;
        /// <summary>
        /// Distance from the canvas top to the dashed max-value line.
        /// </summary>
        private const double MaxValueTopMargin = 30;
        /// <summary>
        /// Both are recomputed on each Draw: the top of the y scale and the width of every bar
        /// (capped at 160).
        /// </summary>
        private double _maxYaxisValue = 0, _maxBarWidth = 0;
        private Line _yaxisLine, _yaxisMaxLine, _yaxisAvgLine, _xaxisLine;
        /// <summary>
        /// Slot width per item, rounded up; bar and tick positions step by this plus 10.
        /// </summary>
        private double _horItemWidth = 0;
        /// <summary>
        /// Fixed width of the max and half-max labels; longer numbers are trimmed with an ellipsis
        /// and shown in full in their tooltip.
        /// </summary>
        private const double _yAxisTextWidth = 35;

        public BarChart()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Arguments left out fall back to normal weight, stretch alignment and zero margin.
        /// </summary>
        private TextBlock CreateTextBlock(string text, FontWeight? fontWeight = null, HorizontalAlignment? horizontalAlignment = null, VerticalAlignment? verticalAlignment = null, Thickness? thickness = null) =>
            new TextBlock()
            {
                Text = text,
                FontWeight = fontWeight ?? FontWeights.Normal,
                HorizontalAlignment = horizontalAlignment ?? HorizontalAlignment.Stretch,
                VerticalAlignment = verticalAlignment ?? VerticalAlignment.Stretch,
                Margin = thickness ?? new Thickness()
            };

        /// <summary>
        /// Maps each drawn bar to its Legend so the mouse handlers can find the tooltip data;
        /// cleared, with handlers detached, on every redraw.
        /// </summary>
        private readonly Dictionary<Border, Legend> LegendDictionary = new Dictionary<Border, Legend>();

        /// <summary>
        /// Spacer panels added to mainGrid for item names; tracked so the next redraw can remove
        /// them, because the grid itself is not cleared.
        /// </summary>
        private readonly List<StackPanel> _xAxisNamePanels = new List<StackPanel>();

        private void SetAxisNames()
        {
            // A top margin of 90 leaves room for the rotated item names above the title; 25 is
            // used when only the small color squares are shown.
            var xAxisName = CreateTextBlock(text: XAxisName,
                                            fontWeight: FontWeights.SemiBold,
                                            horizontalAlignment: HorizontalAlignment.Center,
                                            verticalAlignment: VerticalAlignment.Bottom,
                                            thickness: new Thickness(0, ShowColorinXAxis ? 25 : 90, 0, 0));
            mainGrid.Children.Add(xAxisName);
            Grid.SetRow(xAxisName, 2);
            Grid.SetColumnSpan(xAxisName, 3);

            var yAxisName = CreateTextBlock(text: YAxisName,
                                            fontWeight: FontWeights.SemiBold,
                                            horizontalAlignment: HorizontalAlignment.Left,
                                            verticalAlignment: VerticalAlignment.Center,
                                            thickness: new Thickness(0, 0, 45, 0));
            // Rotated to read bottom-to-top in column 0, spanning all three rows.
            yAxisName.LayoutTransform = new RotateTransform() { Angle = -90 };
            mainGrid.Children.Add(yAxisName);
            Grid.SetColumn(yAxisName, 0);
            Grid.SetRow(yAxisName, 0);
            Grid.SetRowSpan(yAxisName, 3);
        }

        private void ClearLegendsData()
        {
            if (cnvMain != null)
            {
                // The canvas is empty only before the first draw, because every Draw adds axis
                // lines afterwards. So the axis titles are added to mainGrid once, with the
                // XAxisName and YAxisName values of that moment.
                if (cnvMain.Children.Count == 0) SetAxisNames();
                cnvMain.Children.Clear();
                // Other grid children are left in place, so the axis titles survive redraws.
                foreach (var panel in _xAxisNamePanels) mainGrid.Children.Remove(panel);
                _xAxisNamePanels.Clear();
                ClearLegendDictionary();
            }
        }

        /// <summary>
        /// The top of the scale is the largest value plus some headroom. Because max starts at 0,
        /// negative values never raise it, and empty or all-negative data give a scale top of 2.
        /// </summary>
        private void SetMaxValue()
        {
            _maxYaxisValue = 0;
            double max = 0;
            foreach (var legend in Items)
            {
                if (legend.Value > max) max = legend.Value;
            }

            // Even maximum adds 2, any other adds 3: 8 gives 10, 7 gives 10, 7.5 gives 10.5.
            _maxYaxisValue = max % 2 == 0 ? max + 2 : max + 3;
        }
        /// <summary>
        /// Positions a "0" label from the axis lines, so it must run after both lines have been
        /// created.
        /// </summary>
        private void DrawDefaultLegendValue()
        {
            var defLeg = new TextBlock()
            {
                Text = 0.ToString()
            };

            Canvas.SetLeft(defLeg, _yaxisLine.Y1 - 5);
            Canvas.SetTop(defLeg, _xaxisLine.Y1);
        }

        /// <summary>
        /// The scale is recomputed first because the guide-line labels and the bar heights read
        /// _maxYaxisValue. Both axes take their size from the canvas ActualWidth and ActualHeight,
        /// so they depend on the canvas having been laid out; SizeChanged redraws once it has.
        /// </summary>
        private void DrawXandYaxisLines()
        {
            SetMaxValue();

            _yaxisLine = new Line()
            {
                X1 = VertLineHorMargin,
                X2 = VertLineHorMargin, //X2 = X1 to draw vertically
                Y1 = VertLineHorMargin,
                Y2 = cnvMain.ActualHeight
            };

            // The x-axis runs along the canvas bottom and stops 40 short of the right edge.
            _xaxisLine = new Line()
            {
                X1 = VertLineHorMargin,
                X2 = cnvMain.ActualWidth - 40,
                Y1 = cnvMain.ActualHeight,
                Y2 = cnvMain.ActualHeight //Y2 = Y1 to draw horizontally
            };

            cnvMain.Children.Add(_yaxisLine);
            cnvMain.Children.Add(_xaxisLine);

            DrawDefaultLegendValue();
        }
        /// <summary>
        /// Dashed line (dashes and gaps of 2) whose Y2 the caller sets.
        /// </summary>
        private Line CreateLine(double x1, double x2, double y1)
        {
            return new Line()
            {
                StrokeDashArray = new DoubleCollection()
                {
                    2
                },
                X1 = x1,
                X2 = x2,
                Y1 = y1
            };
        }

        /// <summary>
        /// A left of -25 puts the label to the left of the y-axis; subtracting half the measured
        /// text height centres the text on the line.
        /// </summary>
        private void DrawMaxValue(Line lMax)
        {
            var maxValue = new TextBlock()
            {
                Text = _maxYaxisValue.ToString(),
                Width = _yAxisTextWidth,
                TextTrimming = TextTrimming.CharacterEllipsis,
                ToolTip = _maxYaxisValue.ToString()
            };

            var maxValueFormattedText = GetFormattedText(maxValue);
            Canvas.SetLeft(maxValue, -25);
            Canvas.SetTop(maxValue, lMax.Y1 - maxValueFormattedText.Height / 2);

            cnvMain.Children.Add(maxValue);
        }

        /// <summary>
        /// Measures the text with the block's own font and the current UI culture; callers use only
        /// Width and Height to centre labels.
        /// </summary>
        private static FormattedText GetFormattedText(TextBlock textBlock)
        {
            return new FormattedText(textBlock.Text,
                                                System.Globalization.CultureInfo.CurrentUICulture,
                                                FlowDirection.LeftToRight,
                                                new Typeface(textBlock.FontFamily,
                                                             textBlock.FontStyle,
                                                             textBlock.FontWeight,
                                                             textBlock.FontStretch),
                                                textBlock.FontSize, Brushes.Black);
        }

        /// <summary>
        /// Labels the half-way line with half the scale top, for example 5 when the top is 10. The
        /// line sits half way between the max line and the x-axis, so the label and the position
        /// agree.
        /// </summary>
        private void DrawAvgValue(Line lAvg)
        {
            var avgValue = new TextBlock()
            {
                Text = (_maxYaxisValue / 2).ToString(),
                Width = _yAxisTextWidth,
                TextTrimming = TextTrimming.CharacterEllipsis,
                ToolTip = (_maxYaxisValue / 2).ToString()
            };
            var avgValueFormattedText = GetFormattedText(avgValue);
            Canvas.SetLeft(avgValue, -22);
            Canvas.SetTop(avgValue, lAvg.Y1 - (avgValueFormattedText.Height / 2));

            cnvMain.Children.Add(avgValue);
        }

        private void DrawYaxisMaxMinLines()
        {
            //Y will start 30 down from Top
            _yaxisMaxLine = CreateLine(VertLineHorMargin, _xaxisLine.X2, MaxValueTopMargin);

            _yaxisMaxLine.Y2 = _yaxisMaxLine.Y1;

            // Midpoint between the x-axis and the max line: with a canvas height of 330, (330 -
            // 30) / 2 + 30 = 180.
            _yaxisAvgLine = CreateLine(_yaxisMaxLine.X1, _yaxisMaxLine.X2, (_xaxisLine.Y1 - _yaxisMaxLine.Y1) / 2 + MaxValueTopMargin);

            _yaxisAvgLine.Y2 = _yaxisAvgLine.Y1;

            cnvMain.Children.Add(_yaxisMaxLine);
            cnvMain.Children.Add(_yaxisAvgLine);

            DrawMaxValue(_yaxisMaxLine);

            DrawAvgValue(_yaxisAvgLine);
        }

        /// <summary>
        /// Splits the canvas width into equal slots after reserving 20 per item; the bar is the
        /// slot minus 10, capped at 160. Example: width 600 and 4 items give (600 - 80) / 4 = 130
        /// per slot and a bar width of 120.
        /// </summary>
        private void SetLegendMaxWidth()
        {
            _maxBarWidth = (cnvMain.ActualWidth - (Items.Count * LegendsHorMargin)) / Items.Count / 1 - VertLineHorMargin;
            //fallback in case mainwindow is launched with data already populated &&
            //always graph is drawn only once -> error on undeterminate value (infinity is seen)
            if (double.IsInfinity(_maxBarWidth) || double.IsNaN(_maxBarWidth))
            {
                _maxBarWidth = 0;
            }
            if (_maxBarWidth > 160) _maxBarWidth = 160;
            // The same division without subtracting 10, rounded up. Draw returns before
            // DrawLegends when there are no items or the width is 0, so the division only runs
            // with at least one item.
            _horItemWidth = Math.Ceiling((cnvMain.ActualWidth - (Items.Count * LegendsHorMargin)) / Items.Count);
        }

        /// <summary>
        /// Bar height is the value's share of the span between the x-axis and the max line: with a
        /// span of 300 and a scale top of 10, a value of 7 gives 210. Math.Abs makes negative
        /// values draw upward like positive ones.
        /// </summary>
        private void PrepareStackedLegend(Legend legend, out Border border, out double height)
        {
            border = new Border();
            height = 0;

            border = new Border()
            {
                BorderThickness = new Thickness(0, 0, 0, 0),
                BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF4B4B4B"),
                Width = _maxBarWidth,
                Height = Math.Abs(_maxYaxisValue == 0 ? 0 : legend.Value * (_xaxisLine.Y1 - _yaxisMaxLine.Y1) / _maxYaxisValue),
                Background = legend.Color
            };

            // The value inside the bar is rounded by Convert.ToInt32, which rounds halves to even,
            // so 2.5 shows as 2.
            if (ShowValueOn == ShowValueOn.Legend
                || ShowValueOn == ShowValueOn.All)
                border.Child = new TextBlock()
                {
                    Text = Convert.ToInt32(legend.Value).ToString(),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF")
                };
            // The out height equals the bar's height; callers use it to place the bar's top and
            // any label above it.
            height += border.Height;
            border.Height = height;
        }

        /// <summary>
        /// For None and AboveLegend the unrounded value is drawn above the bar, centred on it and 5
        /// units clear of its top; Legend and All show it inside the bar instead.
        /// </summary>
        private void ShowLegendItemValue(Legend item, double BarLeft, double height)
        {
            if (ShowValueOn == ShowValueOn.None
                || ShowValueOn == ShowValueOn.AboveLegend)
            {
                var ltbVal = new TextBlock();
                // The Z-index keeps this label above any other canvas element that overlaps it.
                Panel.SetZIndex(ltbVal, 100);
                ltbVal.Text = item.Value.ToString();
                var ltbValFormattedText = new FormattedText(ltbVal.Text,
                                                            System.Globalization.CultureInfo.CurrentUICulture,
                                                            FlowDirection.LeftToRight,
                                                            new Typeface(ltbVal.FontFamily,
                                                                         ltbVal.FontStyle,
                                                                         ltbVal.FontWeight,
                                                                         ltbVal.FontStretch),
                                                            ltbVal.FontSize,
                                                            Brushes.Black);
                Canvas.SetLeft(ltbVal, BarLeft + (_maxBarWidth / 2 - ltbValFormattedText.Width / 2));
                Canvas.SetTop(ltbVal, _xaxisLine.Y1 - height - ltbValFormattedText.Height - 5);
                cnvMain.Children.Add(ltbVal);
            }
        }

        /// <summary>
        /// Slot sizes are computed before the loop. When the canvas is too narrow for a positive
        /// bar width no bars are drawn, although Draw still calls DrawXaxisLegendNames afterwards.
        /// </summary>
        private void DrawLegends()
        {
            SetLegendMaxWidth();

            if (_maxBarWidth > 0)
            {
                foreach (var item in Items)
                {
                    // The position comes from the first item with the same Id, so items that share
                    // an Id are drawn at the same spot and overlap.
                    var i = Items.ToList().FindIndex(s => s.Id == item.Id);

                    // Left edge: slot width times index, plus 30, plus 10 per earlier item. With a
                    // slot of 130, i = 2 gives 260 + 30 + 20 = 310.
                    var BarLeft = (_horItemWidth * i + LegendsHorMargin + VertLineHorMargin) + (i == 0 ? 0 : 10 * i);

                    Border border;
                    double height;

                    PrepareStackedLegend(item, out border, out height);

                    // Registering also attaches the mouse handlers that drive the tooltip.
                    AddLegendsToDictionary(border, item);

                    cnvMain.Children.Add(border);

                    Canvas.SetLeft(border, BarLeft);
                    // Bars stand on the x-axis: the top is the axis y minus the bar height.
                    Canvas.SetTop(border, _xaxisLine.Y1 - height);

                    ShowLegendItemValue(item, BarLeft, height);
                }
            }
        }

        /// <summary>
        /// X equals the bar's left edge plus half the bar width, so the 5-unit tick sits under the
        /// bar's centre; it uses the loop index rather than the Id lookup in DrawLegends.
        /// </summary>
        private Line DrawLegendCenterLine(double HorItemWidth, int i)
        {
            var centerLine = new Line()
            {
                X1 = (HorItemWidth * i + VertLineHorMargin + ((1d * _maxBarWidth) / 2) + (i == 0 ? 0 : 10 * i)) + LegendsHorMargin
            };

            centerLine.X2 = centerLine.X1;
            centerLine.Y1 = _xaxisLine.Y1;
            centerLine.Y2 = centerLine.Y1 + 5;

            cnvMain.Children.Add(centerLine);

            return centerLine;
        }

        private void DrawXaxisLegendNames(int i, Line l)
        {
            // Color mode draws an 8 by 8 square centred under the tick, 5 below its end, and no
            // name text.
            if (ShowColorinXAxis)
            {
                var color = new Rectangle() { Fill = Items[i].Color };
                color.Width = color.Height = 8;
                Canvas.SetLeft(color, l.X1 - color.Width / 2);
                Canvas.SetTop(color, l.Y2 + 5);
                cnvMain.Children.Add(color);
                return;
            }

            // The name is limited to the bar width plus 10 and trimmed with an ellipsis; the full
            // name is in its tooltip.
            var nameText = new TextBlock()
            {
                Text = Items[i].Name,
                MaxWidth = _maxBarWidth + VertLineHorMargin,
                ToolTip = Items[i].Name,
                TextTrimming = TextTrimming.CharacterEllipsis
            };

            nameText.LayoutTransform = new RotateTransform() { Angle = -35 };

            var nameTextFormattedText = GetFormattedText(nameText);

            // Short names are moved right by half a bar, so they start 20 left of the tick instead
            // of 20 left of the bar's left edge.
            if (nameTextFormattedText.Width < ((_maxBarWidth / 2) + VertLineHorMargin)) nameText.Margin = new Thickness((_maxBarWidth / 2), 0, 0, 0);

            Canvas.SetLeft(nameText, l.X1 - _maxBarWidth / 2 - LegendsHorMargin);
            Canvas.SetTop(nameText, l.Y2 + 5);
            cnvMain.Children.Add(nameText);

            // Spacer placed in grid row 2 and tracked in _xAxisNamePanels so the next redraw
            // removes it.
            StackPanel st = new StackPanel()
            {
                Height = nameText.Width
            };

            mainGrid.Children.Add(st);
            _xAxisNamePanels.Add(st);

            Grid.SetRow(st, 2);
        }

        private void DrawXaxisLegendNames()
        {
            // When Items is null the comparison is false and nothing is drawn.
            for (int i = 0; i < Items?.Count; i++)
            {
                // Reads _horItemWidth and _maxBarWidth set by SetLegendMaxWidth, so this must run
                // after DrawLegends.
                var centerLine = DrawLegendCenterLine(_horItemWidth, i);

                DrawXaxisLegendNames(i, centerLine);
            }
        }

        /// <summary>
        /// Full redraw from scratch, called from Items, ItemsSource, collection changes, Refresh
        /// and size changes.
        /// </summary>
        private void Draw()
        {
            if (Items != null)
            {
                ClearLegendsData();

                DrawXandYaxisLines();

                DrawYaxisMaxMinLines();

                // Axes and guide lines are drawn even for an empty list or a canvas with no width;
                // bars and names need at least one item and a nonzero width.
                if (Items.Count == 0 || cnvMain.ActualWidth == 0)
                    return;

                DrawLegends();

                DrawXaxisLegendNames();
            }
        }

        /// <summary>
        /// Handlers are detached before the map is cleared, so bars removed from the canvas no
        /// longer call into this control.
        /// </summary>
        private void ClearLegendDictionary()
        {
            foreach (var border in LegendDictionary.Keys)
            {
                border.MouseEnter -= Path_MouseEnter;
                border.MouseLeave -= Path_MouseLeave;
                border.MouseMove -= Path_MouseMove;
            }
            LegendDictionary.Clear();
        }

        private void AddLegendsToDictionary(Border legendBorder, Legend legend)
        {
            // Dictionary.Add throws on a duplicate key; each redraw creates new borders after
            // clearing the map, so every key is new.
            LegendDictionary.Add(legendBorder, legend);

            legendBorder.MouseEnter += Path_MouseEnter;
            legendBorder.MouseLeave += Path_MouseLeave;
            legendBorder.MouseMove += Path_MouseMove;
        }

        /// <summary>
        /// Repositions the balloon on every move so it follows the mouse; Handled stops the event
        /// from bubbling.
        /// </summary>
        private void Path_MouseMove(object sender, MouseEventArgs e)
        {
            PrepareTooltip(sender as Border);
            e.Handled = true;
        }

        /// <summary>
        /// Sizes the popup to whichever tooltip element is active: the single text block when it
        /// has text, otherwise the list. A width or height of 0, or of exactly 10, removes the
        /// balloon outline instead of drawing it.
        /// </summary>
        private void PrepareTooltip(Border border)
        {
            tooltipPopup.Width = !string.IsNullOrEmpty(popupTooltip.Text) ? popupTooltip.ActualWidth : popupTooltips.ActualWidth;
            tooltipPopup.Height = !string.IsNullOrEmpty(popupTooltip.Text) ? popupTooltip.ActualHeight : popupTooltips.ActualHeight;

            if (tooltipPopup.Width != 0 && tooltipPopup.Height != 0 && tooltipPopup.Width != VertLineHorMargin && tooltipPopup.Height != VertLineHorMargin)
            {
                // Balloon width is the content width capped at TooltipMaxWidth, plus 25; the
                // height adds 10. Content of 100 by 40 gives a 125 by 50 balloon.
                var width = (int)tooltipPopup.Width + 25 < TooltipMaxWidth + 25 ? (int)tooltipPopup.Width + 25 : TooltipMaxWidth + 25;
                var height = (int)tooltipPopup.Height + 10;

                container.Data = GetPath(width, height);

                container.Fill = Brushes.Black;
                Point point = Mouse.GetPosition(this);
                Point border_point = Mouse.GetPosition(border);
                // Centred horizontally on the mouse; vertically it is offset from the mouse by the
                // mouse's position within the bar, the bar height, the popup height and a fixed 80
                // plus 65.
                tooltipPopup.Margin = new Thickness(point.X - (tooltipPopup.ActualWidth / 2), point.Y + border_point.Y - border.ActualHeight - tooltipPopup.ActualHeight - 80 - (65), 0, 0);
            }
            else
            {
                container.Data = null;
            }
        }

        /// <summary>
        /// Hides the balloon when the mouse leaves a bar; MouseEnter shows it again.
        /// </summary>
        private void Path_MouseLeave(object sender, MouseEventArgs e)
        {
            tooltipPopup.Visibility = Visibility.Collapsed;
            e.Handled = true;
        }

        /// <summary>
        /// Fills the popup from the bar's Legend. A non-empty Tooltip string is shown on its own;
        /// otherwise the text block is hidden and emptied and the Tooltips list is shown, which
        /// also makes PrepareTooltip measure the list.
        /// </summary>
        private void Path_MouseEnter(object sender, MouseEventArgs e)
        {
            tooltipPopup.Visibility = Visibility.Visible;

            popupTooltip.Inlines.Clear();
            popupTooltip.MaxWidth = TooltipMaxWidth;
            popupTooltips.MaxWidth = TooltipMaxWidth;

            // The lookup throws if the sender is not a registered bar; this handler is attached
            // only in AddLegendsToDictionary.
            Legend legend = LegendDictionary[sender as Border];

            if (!string.IsNullOrEmpty(legend.Tooltip))
            {
                popupTooltip.Visibility = Visibility.Visible;

                popupTooltip.Text = legend.Tooltip;
                popupTooltips.ItemsSource = null;
            }
            else
            {
                popupTooltip.Visibility = Visibility.Collapsed;
                popupTooltip.Text = string.Empty;

                popupTooltips.ItemsSource = legend.Tooltips;
            }

            PrepareTooltip(sender as Border);
        }

        /// <summary>
        /// Outlines a box with a downward pointer on its bottom edge. For width 125 and height 50:
        /// newWidth 105, x = 105 / 2 - 10 = 42 by integer division, y = 45, giving a 105 by 45 box
        /// with a pointer from 42 to 62, its tip at (52, 55). The path ends back at its start
        /// point.
        /// </summary>
        private Geometry GetPath(int width, int height)
        {
            string PathString = "M {0},{1} L{2},{3} L{4},{5} L{6},{7} L{8},0 L0,0 L0,{9} L{10},{11}";

            int newWidth = width - 2 * 10;
            int x = (newWidth / 2) - 10;
            int y = height - 5;

            return Geometry.Parse(string.Format(PathString, x, y, x + 10, y + 10, x + 20, y, newWidth, y, newWidth, y, x, y));
        }

        /// <summary>
        /// Public redraw for callers that change Items in place, because the Items setter only
        /// redraws when a different collection is assigned.
        /// </summary>
        public void Refresh()
        {
            Draw();
        }

        /// <summary>
        /// Every coordinate comes from the canvas's actual size, so any resize redraws the whole
        /// chart.
        /// </summary>
        private void SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Draw();
        }
    }
}
