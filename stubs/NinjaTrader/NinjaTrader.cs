// Stand-in for NinjaTrader 7's indicator API: only the members that jallaZa.cs uses, plus the few
// through which a host (the tests, the example) drives an indicator as NinjaTrader does.
// NinjaTrader's renderer is not rebuilt: nothing here draws.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;

namespace NinjaTrader
{
    public static class License
    {
        public static string MachineId
        {
            get { return Environment.MachineName; }
        }
    }
}

namespace NinjaTrader.Cbi
{
    public static class Core
    {
        // NinjaTrader's is the user's documents folder + "NinjaTrader 7"
        public static string UserDataDir = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "NinjaTrader 7")).FullName + Path.DirectorySeparatorChar;
    }
}

namespace NinjaTrader.Data
{
    // One value a bar, read back by bars ago from the indicator's current bar.
    public class DataSeries
    {
        private Indicator.Indicator indicator;
        private List<double> values = new List<double>();

        public DataSeries(Indicator.Indicator indicator)
        {
            this.indicator = indicator;
        }

        public int Count
        {
            get { return indicator.CurrentBar + 1; }
        }

        public double this[int barsAgo]
        {
            get { return values[indicator.CurrentBar - barsAgo]; }
        }

        public void Set(double value)
        {
            while (values.Count <= indicator.CurrentBar)
                values.Add(0);
            values[indicator.CurrentBar] = value;
        }
    }
}

namespace NinjaTrader.Gui.Chart
{
    public class ChartControl
    {
        public Panel ChartPanel { get; } = new Panel();
    }

    public class Plot
    {
        /// <summary>
        /// The pen and name are dropped here, while NinjaTrader's Plot keeps both for drawing and
        /// naming the plot.
        /// </summary>
        public Plot(Pen pen, string name) { }
    }

    public class Line
    {
        /// <summary>
        /// The colour is ignored in this stub; NinjaTrader's Line keeps a pen made from it.
        /// </summary>
        public Line(Color color, double value, string name)
        {
            Value = value;
            Name = name;
        }

        public double Value { get; set; }
        public string Name { get; private set; }
    }

    public class GridCategoryAttribute : CategoryAttribute
    {
        public GridCategoryAttribute(string category) : base(category) { }
    }
}

namespace NinjaTrader.Indicator
{
    public class Indicator
    {
        public Indicator()
        {
            High = new DataSeries(this);
            Low = new DataSeries(this);
            Close = new DataSeries(this);
        }

        [XmlIgnore]
        public ChartControl ChartControl { get; set; }
        [XmlIgnore]
        public Color BackColor { get; set; }
        [XmlIgnore]
        public List<Line> Lines { get; } = new List<Line>();
        [XmlIgnore]
        public int CurrentBar { get; private set; } = -1;
        [XmlIgnore]
        public DataSeries Value { get; private set; }
        protected DataSeries High { get; private set; }
        protected DataSeries Low { get; private set; }
        protected DataSeries Close { get; private set; }

        protected virtual void Initialize() { }
        protected virtual void OnStartUp() { }
        protected virtual void OnBarUpdate() { }
        protected virtual void OnTermination() { }

        public virtual void Plot(Graphics graphics, Rectangle bounds, double min, double max) { }

        // The first plot's values are Value.
        protected void Add(Plot plot)
        {
            // Only the first Add creates a series here, while NinjaTrader gives every added plot
            // its own series in Values.
            if (Value == null)
                Value = new DataSeries(this);
        }

        protected void Add(Line line)
        {
            Lines.Add(line);
        }

        protected void Print(string message)
        {
            Console.WriteLine(message);
        }

        // The host's part: start on the chart set in ChartControl (if any), feed bars, remove.
        public void Start()
        {
            Initialize();
            OnStartUp();
        }

        public void AddBar(double high, double low, double close)
        {
            CurrentBar++;
            High.Set(high);
            Low.Set(low);
            Close.Set(close);
            BackColor = Color.Empty;
            OnBarUpdate();
        }

        public void Remove()
        {
            OnTermination();
        }
    }
}
