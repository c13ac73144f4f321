using NormeZo.ChartControls.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NormeZo.ChartControls
{
    /// <summary>
    /// Draws series over positions 0..n-1 from left to right: <see cref="ColumnSeries"/> as
    /// columns side by side, <see cref="StackedColumnSeries"/> as one stacked column beside them,
    /// <see cref="LineSeries"/> as lines with a point per value. Series scale on the left y-axis, or
    /// on the right one when ScalesYAt is 1 or more. Values below 0 are drawn as 0; pie series are not
    /// drawn.
    /// </summary>
    public class CartesianChart : Chart
    {
        private const double AxisLabelWidth = 40;
        private const double PlotMargin = 10;

        protected override void Draw(IList<Series> series)
        {
            var drawn = series.Where(s => !(s is PieSeries))
                              .Select(s => new { Series = s, Values = GetValues(s).Select(v => Math.Max(0, v)).ToList() })
                              .Where(s => s.Values.Count > 0)
                              .ToList();
            if (drawn.Count == 0) return;

            var count = drawn.Max(s => s.Values.Count);
            var hasRightAxis = drawn.Any(s => AxisOf(s.Series) == 1);
            var left = AxisLabelWidth;
            var top = PlotMargin;
            var width = PlotArea.ActualWidth - left - (hasRightAxis ? AxisLabelWidth : PlotMargin);
            var height = PlotArea.ActualHeight - top - PlotMargin;
            if (width <= 0 || height <= 0) return;

            // Top of each axis: the largest column, line value or stack on it; 1 when all are 0.
            var max = new double[2];
            for (var axis = 0; axis < 2; axis++)
            {
                var onAxis = drawn.Where(s => AxisOf(s.Series) == axis).ToList();
                var stacks = Enumerable.Range(0, count).Select(i => onAxis.Where(s => s.Series is StackedColumnSeries && i < s.Values.Count).Sum(s => s.Values[i]));
                var singles = onAxis.Where(s => !(s.Series is StackedColumnSeries)).SelectMany(s => s.Values);
                max[axis] = stacks.Concat(singles).DefaultIfEmpty(0).Max();
                if (max[axis] <= 0) max[axis] = 1;
            }
            double Y(double value, int axis) => top + height - value / max[axis] * height;

            DrawAxes(left, top, width, height, max, hasRightAxis);

            // The points of every series at a position, shared by the tooltips of that position.
            var shared = Enumerable.Range(0, count).Select(i =>
            {
                var data = new TooltipData();
                data.Points.AddRange(drawn.Where(s => i < s.Values.Count).Select(s => new ChartPoint() { SeriesView = s.Series, Key = i, Value = s.Values[i] }));
                return data;
            }).ToList();
            ChartPoint PointOf(Series s, int i) => shared[i].Points.First(p => p.SeriesView == s);

            var slot = width / count;
            var columns = drawn.Where(s => s.Series is ColumnSeries).ToList();
            var stacked = drawn.Where(s => s.Series is StackedColumnSeries).ToList();
            var groups = columns.Count + (stacked.Count > 0 ? 1 : 0);
            var barWidth = groups == 0 ? 0 : slot * 0.8 / groups;
            for (var i = 0; i < count; i++)
            {
                var x = left + i * slot + slot * 0.1;
                foreach (var column in columns)
                {
                    if (i < column.Values.Count)
                        AddBar(x, Y(column.Values[i], AxisOf(column.Series)), Y(0, AxisOf(column.Series)), barWidth, column.Series, PointOf(column.Series, i), shared[i]);
                    x += barWidth;
                }
                var stackTop = new double[2];
                foreach (var part in stacked.Where(s => i < s.Values.Count && s.Values[i] > 0))
                {
                    var axis = AxisOf(part.Series);
                    AddBar(x, Y(stackTop[axis] + part.Values[i], axis), Y(stackTop[axis], axis), barWidth, part.Series, PointOf(part.Series, i), shared[i]);
                    stackTop[axis] += part.Values[i];
                }
            }

            foreach (var line in drawn.Where(s => s.Series is LineSeries))
            {
                var lineSeries = (LineSeries)line.Series;
                var points = line.Values.Select((v, i) => new Point(left + i * slot + slot / 2, Y(v, AxisOf(lineSeries)))).ToList();
                var stroke = GetBrush(lineSeries);
                if (lineSeries.Fill != null && !(lineSeries.Fill is SolidColorBrush solid && solid.Color.A == 0))
                {
                    var baseline = Y(0, AxisOf(lineSeries));
                    PlotArea.Children.Add(new Path() { Data = CreateLine(points, lineSeries.LineSmoothness, baseline), Fill = lineSeries.Fill, IsHitTestVisible = false });
                }
                PlotArea.Children.Add(new Path() { Data = CreateLine(points, lineSeries.LineSmoothness, null), Stroke = stroke, StrokeThickness = 2, IsHitTestVisible = false });
                for (var i = 0; i < points.Count; i++)
                {
                    var marker = new Ellipse() { Width = 8, Height = 8, Fill = stroke, Stroke = Brushes.White, StrokeThickness = 1 };
                    Canvas.SetLeft(marker, points[i].X - 4);
                    Canvas.SetTop(marker, points[i].Y - 4);
                    AddDataElement(marker, PointOf(lineSeries, i), shared[i], TooltipSelectionMode.SharedXValues);
                }
            }
        }

        /// <summary>
        /// 0 for the left axis; any ScalesYAt above 0 is the right axis.
        /// </summary>
        private static int AxisOf(Series series) => series.YAxisIndex > 0 ? 1 : 0;

        private void AddBar(double left, double top, double bottom, double width, Series series, ChartPoint point, TooltipData data)
        {
            var bar = new Rectangle() { Width = Math.Max(0, width - 2), Height = Math.Max(0, bottom - top), Fill = GetBrush(series) };
            Canvas.SetLeft(bar, left + 1);
            Canvas.SetTop(bar, top);
            AddDataElement(bar, point, data, TooltipSelectionMode.SharedXValues);
        }

        /// <summary>
        /// The x-axis, and dashed guides at half and full height with each axis' values beside
        /// them: the left axis' on the left, the right axis' on the right.
        /// </summary>
        private void DrawAxes(double left, double top, double width, double height, double[] max, bool hasRightAxis)
        {
            PlotArea.Children.Add(new Line() { X1 = left, X2 = left + width, Y1 = top + height, Y2 = top + height, Stroke = Brushes.Gray, StrokeThickness = 1 });
            foreach (var share in new[] { 0d, 0.5, 1 })
            {
                var y = top + height - share * height;
                if (share > 0)
                    PlotArea.Children.Add(new Line() { X1 = left, X2 = left + width, Y1 = y, Y2 = y, Stroke = Brushes.LightGray, StrokeThickness = 1, StrokeDashArray = new DoubleCollection() { 2 } });
                AddLabel(FormatValue(max[0] * share), new Point(left / 2, y), Brushes.Black);
                if (hasRightAxis)
                    AddLabel(FormatValue(max[1] * share), new Point(left + width + AxisLabelWidth / 2, y), Brushes.Black);
            }
        }

        /// <summary>
        /// A line through the points: straight segments for smoothness 0, curves up to 1. With a
        /// baseline the figure is closed down to it, for the area under the line.
        /// </summary>
        private static Geometry CreateLine(List<Point> points, double smoothness, double? baseline)
        {
            smoothness = Math.Max(0, Math.Min(1, smoothness));
            var figure = new PathFigure() { StartPoint = baseline.HasValue ? new Point(points[0].X, baseline.Value) : points[0] };
            if (baseline.HasValue) figure.Segments.Add(new LineSegment(points[0], true));
            for (var i = 1; i < points.Count; i++)
            {
                if (smoothness == 0)
                {
                    figure.Segments.Add(new LineSegment(points[i], true));
                }
                else
                {
                    var offset = (points[i].X - points[i - 1].X) / 2 * smoothness;
                    figure.Segments.Add(new BezierSegment(new Point(points[i - 1].X + offset, points[i - 1].Y), new Point(points[i].X - offset, points[i].Y), points[i], true));
                }
            }
            if (baseline.HasValue)
            {
                figure.Segments.Add(new LineSegment(new Point(points[points.Count - 1].X, baseline.Value), true));
                figure.IsClosed = true;
            }
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }
    }
}
