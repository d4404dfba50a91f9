// Stand-in for Microcharts (Chart, PieChart, ChartEntry): a chart keeps its entries, their colours and its
// background for the view that draws it.
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    public class ChartEntry
    {
        public ChartEntry(float value)
        {
            Value = value;
        }

        public float Value { get; }

        public SKColor Color { get; set; } = SKColors.Black;
    }

    public abstract class Chart
    {
        IEnumerable<ChartEntry> _entries = Enumerable.Empty<ChartEntry>();

        public SKColor BackgroundColor { get; set; } = SKColors.White;

        public IEnumerable<ChartEntry> Entries
        {
            get => _entries;
            set => _entries = value ?? Enumerable.Empty<ChartEntry>();
        }
    }

    public class PieChart : Chart
    {
        /// <summary>The size of the hole in the middle, as a share of the radius (0 is a full pie).</summary>
        public float HoleRadius { get; set; }
    }
}
