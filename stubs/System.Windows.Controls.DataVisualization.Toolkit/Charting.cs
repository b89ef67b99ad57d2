// Stand-in for the WPF Toolkit charts (not served by NuGet): a Chart hosting pie series drawn from an items source.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// Lays its series over each other.
    /// </summary>
    [ContentProperty("Series")]
    public class Chart : ContentControl
    {
        private readonly Grid FGrid = new Grid();

        public Chart()
        {
            Content = FGrid;
            Series = new ObservableCollection<PieSeries>();
            ((ObservableCollection<PieSeries>)Series).CollectionChanged += delegate
            {
                FGrid.Children.Clear();
                foreach (var series in Series)
                    FGrid.Children.Add(series);
            };
        }

        /// <summary>
        /// Takes only PieSeries here; the toolkit's Chart.Series holds any ISeries.
        /// </summary>
        public Collection<PieSeries> Series { get; private set; }
    }

    /// <summary>
    /// One slice per item of ItemsSource: the value read by DependentValuePath sizes it, the one
    /// read by IndependentValuePath labels it in the legend.
    /// </summary>
    public class PieSeries : FrameworkElement
    {
        private static readonly Brush[] FBrushes = { Brushes.Green, Brushes.Red, Brushes.Orange, Brushes.Gray, Brushes.SteelBlue };

        public string IndependentValuePath { get; set; }
        public string DependentValuePath { get; set; }
        /// <summary>
        /// A plain property here: neither setting it nor changing the collection redraws the series
        /// until Refresh is called, whereas the toolkit's ItemsSource is a dependency property that
        /// follows collection changes.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }

        /// <summary>
        /// Redraws from the current items.
        /// </summary>
        public void Refresh()
        {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (ItemsSource == null) return;
            var items = new ArrayList();
            double total = 0;
            foreach (var item in ItemsSource)
            {
                items.Add(item);
                total += Convert.ToDouble(Read(item, DependentValuePath), CultureInfo.InvariantCulture);
            }
            var radius = Math.Min(ActualWidth / 2, ActualHeight) / 2;
            var center = new Point(radius, ActualHeight / 2);
            double angle = 0;
            for (int i = 0; i < items.Count; i++)
            {
                var brush = FBrushes[i % FBrushes.Length];
                var value = Convert.ToDouble(Read(items[i], DependentValuePath), CultureInfo.InvariantCulture);
                if (total > 0 && value > 0)
                {
                    var sweep = value / total * 2 * Math.PI;
                    if (value >= total)
                        dc.DrawEllipse(brush, null, center, radius, radius);
                    else
                        dc.DrawGeometry(brush, null, Slice(center, radius, angle, sweep));
                    angle += sweep;
                }
                var label = new FormattedText(Convert.ToString(Read(items[i], IndependentValuePath)), CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, new Typeface("Segoe UI"), 12, Brushes.Black);
                dc.DrawRectangle(brush, null, new Rect(2 * radius + 10, 4 + i * 18, 10, 10));
                dc.DrawText(label, new Point(2 * radius + 24, i * 18));
            }
        }

        private static Geometry Slice(Point c, double r, double from, double sweep)
        {
            var figure = new PathFigure { StartPoint = c, IsClosed = true };
            figure.Segments.Add(new LineSegment(new Point(c.X + r * Math.Cos(from), c.Y + r * Math.Sin(from)), false));
            figure.Segments.Add(new ArcSegment(new Point(c.X + r * Math.Cos(from + sweep), c.Y + r * Math.Sin(from + sweep)),
                new Size(r, r), 0, sweep > Math.PI, SweepDirection.Clockwise, false));
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }

        private static object Read(object item, string path)
        {
            return item.GetType().GetProperty(path).GetValue(item, null);
        }
    }
}
