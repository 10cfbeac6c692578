using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using NinjaTrader.Indicator;
using Xunit;

public class jallaZaTests
{
    // Each bar 1 higher: only +DM moves, so with Period 2 the ADX goes halfway to 100 a bar: 50, 75, 87.5, 93.75
    static Color[] Rising(jallaZa indicator, int bars)
    {
        indicator.Start();
        Color[] colors = new Color[bars];
        for (int i = 0; i < bars; i++)
        {
            indicator.AddBar(10 + i, 8 + i, 9 + i);
            colors[i] = indicator.BackColor;
        }
        return colors;
    }

    [Fact]
    public void AdxPlot()
    {
        jallaZa indicator = new jallaZa { Period = 2 };
        indicator.Start();
        indicator.AddBar(10, 8, 9);
        Assert.Equal(50, indicator.Value[0]);
        indicator.AddBar(12, 9, 11);    // TR 3, +DM 2: +DI 40, -DI 0, DX 100
        Assert.Equal(75, indicator.Value[0]);
        indicator.AddBar(11, 7, 8);     // TR 4 (low to last close), -DM 2: ATR 6.5, +DI 1, -DI 2, DX 100/3
        Assert.Equal(325.0 / 6, indicator.Value[0], 9);
    }

    [Fact]
    public void BackgroundColours()
    {
        Color[] colors = Rising(new jallaZa { Period = 2, NonTrendingLevel = 75, TrendingLevel = 90 }, 4);
        Assert.Equal(new[] { Color.Empty, Color.Orange, Color.Blue, Color.Empty }, colors);
    }

    [Fact]
    public void TrendEndColourOnceTrendEndBarsHavePassed()
    {
        // 75 rises under TrendEndLevel 80; then 87.5, 93.75, 96.875 stay between the levels
        Color[] colors = Rising(new jallaZa { Period = 2, NonTrendingLevel = 1, TrendingLevel = 100, TrendEndLevel = 80, TrendEndBars = 2 }, 5);
        Assert.Equal(new[] { Color.Empty, Color.Blue, Color.Blue, Color.Violet, Color.Violet }, colors);
    }

    [Fact]
    public void LevelLines()
    {
        jallaZa indicator = new jallaZa { TrendingLevel = 70, NonTrendingLevel = 25, TrendEndLevel = 45 };
        indicator.Start();
        Assert.Equal(new double[] { 70, 25, 45 }, indicator.Lines.Select(line => line.Value));
    }

    [Fact]
    public void ParametersClampAndLoadFromXml()
    {
        jallaZa indicator = new jallaZa { Period = 0, TrendEndLevel = 0, TrendingLevel = 70, TrendingColor = Color.FromArgb(128, Color.Red) };
        Assert.Equal(1, indicator.Period);
        Assert.Equal(1, indicator.TrendEndLevel);
        XmlSerializer serializer = new XmlSerializer(typeof(jallaZa));
        StringWriter xml = new StringWriter();
        serializer.Serialize(xml, indicator);
        jallaZa loaded = (jallaZa)serializer.Deserialize(new StringReader(xml.ToString().Replace("Orange", "NoSuchColour")));
        Assert.Equal(70, loaded.TrendingLevel);
        Assert.Equal(1, loaded.Period);
        Assert.Equal(Color.Violet, loaded.TrendEndColor);
        Assert.Equal(Color.FromArgb(128, Color.Red).ToArgb(), loaded.TrendingColor.ToArgb());
        Assert.Equal(Color.Black, loaded.NonTrendingColor);
    }
}
