/*
 * Draws pie and doughnut slices on the plot area. Draw sums the values of each PieSeries, keeps
 * only the positive sums, and gives each slice a share of 360 degrees in proportion to its sum,
 * starting at the top. CreateSlice builds each outline from angles through PointAt. Each slice's
 * path goes to AddDataElement with a tooltip holding only its own point.
 */
using NormeZo.ChartControls.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NormeZo.ChartControls
{
    /// <summary>
    /// Draws each <see cref="PieSeries"/> as a slice sized by the sum of its values, clockwise from
    /// the top; with an InnerRadius it is a doughnut. Other series are not drawn.
    /// </summary>
    public class PieChart : Chart
    {
        public static readonly DependencyProperty InnerRadiusProperty = DependencyProperty.Register("InnerRadius", typeof(double), typeof(PieChart), new PropertyMetadata(0d, (sender, e) => (sender as PieChart).Redraw()));

        /// <summary>
        /// Radius of the hole in the middle; 0 draws a full pie.
        /// </summary>
        public double InnerRadius
        {
            get { return (double)GetValue(InnerRadiusProperty); }
            set { SetValue(InnerRadiusProperty, value); }
        }

        protected override void Draw(IList<Series> series)
        {
            // Slices with no positive total take no room.
            var slices = series.OfType<PieSeries>()
                               .Select(s => new { Series = s, Value = GetValues(s).Sum() })
                               .Where(s => s.Value > 0)
                               .ToList();
            var total = slices.Sum(s => s.Value);
            // The radius fits the smaller side, less 2 pixels of margin; a 200 by 100 plot area
            // gives 100 / 2 - 2 = 48.
            var radius = Math.Min(PlotArea.ActualWidth, PlotArea.ActualHeight) / 2 - 2;
            // Nothing is drawn when no slice has a positive sum or the area is too small for a
            // pie.
            if (total <= 0 || radius <= 0) return;

            // The hole stays between 0 and one pixel less than the radius, so a ring at least 1
            // pixel wide remains; with radius 48, an InnerRadius of 60 becomes 47.
            var inner = Math.Max(0, Math.Min(InnerRadius, radius - 1));
            var center = new Point(PlotArea.ActualWidth / 2, PlotArea.ActualHeight / 2);
            // Angles are in degrees with y pointing down, so -90 is the top and growing angles
            // turn clockwise.
            var start = -90d;
            foreach (var slice in slices)
            {
                // Example: sums 30 and 10 give a total of 40 and sweeps of 270 and 90, so the
                // first slice runs from -90 to 180 degrees.
                var sweep = slice.Value / total * 360;
                var path = new Path()
                {
                    Data = CreateSlice(center, radius, inner, start, sweep),
                    Fill = GetBrush(slice.Series),
                    Stroke = Brushes.White,
                    StrokeThickness = 1
                };
                // The tooltip point carries the slice's whole sum, with key 0.
                var point = new ChartPoint() { SeriesView = slice.Series, Key = 0, Value = slice.Value };
                var data = new TooltipData();
                data.Points.Add(point);
                AddDataElement(path, point, data, TooltipSelectionMode.OnlySender);

                // The label sits halfway across the ring, at the middle of the slice's angle.
                if (slice.Series.DataLabels)
                    AddLabel(FormatValue(slice.Value), PointAt(center, (radius + inner) / 2, start + sweep / 2), Brushes.White);

                start += sweep;
            }
        }

        private static Point PointAt(Point center, double radius, double angle)
        {
            var radians = angle * Math.PI / 180;
            return new Point(center.X + radius * Math.Cos(radians), center.Y + radius * Math.Sin(radians));
        }

        private static Geometry CreateSlice(Point center, double radius, double inner, double start, double sweep)
        {
            // An arc whose ends meet draws nothing, so a slice that is the whole pie is a circle
            // (with the hole cut out).
            if (sweep >= 359.99)
            {
                Geometry circle = new EllipseGeometry(center, radius, radius);
                return inner > 0
                    ? new CombinedGeometry(GeometryCombineMode.Exclude, circle, new EllipseGeometry(center, inner, inner))
                    : circle;
            }

            var end = start + sweep;
            // A sweep over 180 degrees needs the large arc, or the arc would take the short way
            // between the same two ends.
            var isLargeArc = sweep > 180;
            var figure = new PathFigure() { StartPoint = PointAt(center, radius, start), IsClosed = true };
            // The outer arc runs clockwise to the end angle; the inner arc comes back
            // counterclockwise to the start, and IsClosed joins it to the first point.
            figure.Segments.Add(new ArcSegment(PointAt(center, radius, end), new Size(radius, radius), 0, isLargeArc, SweepDirection.Clockwise, true));
            if (inner > 0)
            {
                figure.Segments.Add(new LineSegment(PointAt(center, inner, end), true));
                figure.Segments.Add(new ArcSegment(PointAt(center, inner, start), new Size(inner, inner), 0, isLargeArc, SweepDirection.Counterclockwise, true));
            }
            else
            {
                // Without a hole, the slice closes through the center.
                figure.Segments.Add(new LineSegment(center, true));
            }
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }
    }
}
