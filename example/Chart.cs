// Does NinjaTrader's part for jallaZa, and no more: loads the indicator (from a template when there
// is one), puts it on a chart window, feeds it the bars, lets it paint the chart panel, and on close
// removes it and saves the template. Usage: Chart <bars.csv> [template.xml]
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Indicator;

static class Chart
{
    [STAThread]
    static void Main(string[] args)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(jallaZa));
        string template = args.Length > 1 ? args[1] : null;
        jallaZa indicator = new jallaZa();
        // File.Exists gives false for a null path, so without a template argument the indicator
        // keeps its defaults.
        if (File.Exists(template))
            using (StreamReader reader = new StreamReader(template))
                indicator = (jallaZa)serializer.Deserialize(reader);

        Form window = new Form { Text = "jallaZa", ClientSize = new Size(600, 300) };
        ChartControl chart = new ChartControl();
        chart.ChartPanel.Dock = DockStyle.Fill;
        window.Controls.Add(chart.ChartPanel);
        indicator.ChartControl = chart;
        // Start runs Initialize, which creates the lines, and OnStartUp, which sets their levels,
        // so the lines are only printed after it.
        indicator.Start();
        foreach (Line line in indicator.Lines)
            Console.WriteLine(line.Name + " " + line.Value);

        foreach (string row in File.ReadLines(args[0]))
        {
            string[] cells = row.Split(',');
            double high;
            // Columns are time, high, low, close. A row whose high is not a number is skipped; a
            // row with fewer than four cells throws.
            if (!double.TryParse(cells[1], NumberStyles.Float, CultureInfo.InvariantCulture, out high))
                continue;    // the header
            indicator.AddBar(high, double.Parse(cells[2], CultureInfo.InvariantCulture), double.Parse(cells[3], CultureInfo.InvariantCulture));
            // BackColor is reset to empty before each bar, so "none" means the indicator left the
            // background alone for that bar.
            Console.WriteLine(cells[0] + " " + indicator.Value[0].ToString("0.00", CultureInfo.InvariantCulture) + " " + (indicator.BackColor.IsEmpty ? "none" : indicator.BackColor.Name));
        }

        // The 0 to 100 range is the ADX scale.
        chart.ChartPanel.Paint += (sender, e) => indicator.Plot(e.Graphics, chart.ChartPanel.ClientRectangle, 0, 100);
        window.FormClosed += (sender, e) =>
        {
            indicator.Remove();
            // The template is written whenever a path was given, which creates the file on the
            // first run.
            if (template != null)
                using (StreamWriter writer = new StreamWriter(template))
                    serializer.Serialize(writer, indicator);
        };
        Application.Run(window);
    }
}
