using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using Caltanex;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Indicator;
using Xunit;

public class jallaZaTests
{
    /// <summary>
    /// Set before the static constructor body runs, since static field initialisers run first, so
    /// Server.Start gets a real port.
    /// </summary>
    static readonly int port = FreePort();

    static jallaZaTests()
    {
        Server.Start(port);
    }

    /// <summary>
    /// Binding to port 0 lets the system pick an unused port, which is read back and released for
    /// the caller to bind.
    /// </summary>
    static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int free = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return free;
    }

    // Started on a 300 x 200 chart, with an empty user data folder and caltanex.com reached through a proxy on this machine
    static jallaZa OnChart(jallaZa indicator, int proxyPort)
    {
        // Requests that use the default proxy go to this port, so a port with no listener, as
        // NoLogoToBeHad passes, leaves nothing to answer them.
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", proxyPort);
        // A new random folder per call, so no file from an earlier test is found there; the
        // trailing separator lets a file name be appended directly, as LogoOnTheChart does.
        Core.UserDataDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName + Path.DirectorySeparatorChar;
        indicator.ChartControl = new ChartControl();
        // Matches the 300 x 200 bitmap that LogoOnTheChart paints into.
        indicator.ChartControl.ChartPanel.Size = new Size(300, 200);
        indicator.Start();
        return indicator;
    }

    // Each bar 1 higher: only +DM moves, so with Period 2 the ADX goes halfway to 100 a bar: 50, 75, 87.5, 93.75
    static Color[] Rising(jallaZa indicator, int bars)
    {
        // Start runs Initialize and OnStartUp, so the caller passes the indicator unstarted.
        indicator.Start();
        Color[] colors = new Color[bars];
        for (int i = 0; i < bars; i++)
        {
            indicator.AddBar(10 + i, 8 + i, 9 + i);
            // AddBar empties BackColor before OnBarUpdate, so this records only the colour set for
            // this bar.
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
        // The ADX moves halfway from 75 toward DX 100/3: (75 + 100/3) / 2 = 325/6, about 54.17,
        // compared to 9 decimal places.
        Assert.Equal(325.0 / 6, indicator.Value[0], 9);
    }

    [Fact]
    public void BackgroundColours()
    {
        Color[] colors = Rising(new jallaZa { Period = 2, NonTrendingLevel = 75, TrendingLevel = 90 }, 4);
        // Paired with ADX 50, 75, 87.5 and 93.75: none at 50, Orange at 75, Blue at 87.5, and none
        // at 93.75, which is above TrendingLevel 90.
        Assert.Equal(new[] { Color.Empty, Color.Orange, Color.Blue, Color.Empty }, colors);
    }

    [Fact]
    public void TrendEndColourOnceTrendEndBarsHavePassed()
    {
        // 75 rises under TrendEndLevel 80; then 87.5, 93.75, 96.875 stay between the levels
        Color[] colors = Rising(new jallaZa { Period = 2, NonTrendingLevel = 1, TrendingLevel = 100, TrendEndLevel = 80, TrendEndBars = 2 }, 5);
        // Paired with ADX 50, 75, 87.5, 93.75 and 96.875: Blue for 75 and 87.5, then Violet for
        // the last two.
        Assert.Equal(new[] { Color.Empty, Color.Blue, Color.Blue, Color.Violet, Color.Violet }, colors);
    }

    [Fact]
    public void LevelLines()
    {
        jallaZa indicator = new jallaZa { TrendingLevel = 70, NonTrendingLevel = 25, TrendEndLevel = 45 };
        indicator.Start();
        // The order checked is trending, non-trending, trend end.
        Assert.Equal(new double[] { 70, 25, 45 }, indicator.Lines.Select(line => line.Value));
    }

    [Fact]
    public void ParametersClampAndLoadFromXml()
    {
        jallaZa indicator = new jallaZa { Period = 0, TrendEndLevel = 0, TrendingLevel = 70, TrendingColor = Color.FromArgb(128, Color.Red) };
        // Both were set to 0 and read back as 1.
        Assert.Equal(1, indicator.Period);
        Assert.Equal(1, indicator.TrendEndLevel);
        XmlSerializer serializer = new XmlSerializer(typeof(jallaZa));
        StringWriter xml = new StringWriter();
        serializer.Serialize(xml, indicator);
        // Swapping the name Orange in the XML for an unknown name checks that such a colour loads
        // as Black, as the last assertion shows, while the other fields load as written.
        jallaZa loaded = (jallaZa)serializer.Deserialize(new StringReader(xml.ToString().Replace("Orange", "NoSuchColour")));
        Assert.Equal(70, loaded.TrendingLevel);
        Assert.Equal(1, loaded.Period);
        Assert.Equal(Color.Violet, loaded.TrendEndColor);
        // Compared as ARGB, since Color.Equals also compares how a colour was made, not only its
        // channels.
        Assert.Equal(Color.FromArgb(128, Color.Red).ToArgb(), loaded.TrendingColor.ToArgb());
        Assert.Equal(Color.Black, loaded.NonTrendingColor);
    }

    [Fact]
    public void LogoOnTheChart()
    {
        foreach (bool shortLogo in new[] { false, true })
        {
            jallaZa indicator = OnChart(new jallaZa { ShortLogo = shortLogo }, port);
            // The file name depends on ShortLogo, and the widths 120 and 40 tell the two downloads
            // apart.
            Bitmap logo = new Bitmap(Core.UserDataDir + (shortLogo ? "caltanex.short.png" : "caltanex.logo.png"));
            Assert.Equal(shortLogo ? 40 : 120, logo.Width);
            // The panel is expected to hold one control, sized like the logo.
            Assert.Equal(logo.Size, indicator.ChartControl.ChartPanel.Controls.Cast<Control>().Single().Size);
            Bitmap chart = new Bitmap(300, 200);
            using (Graphics graphics = Graphics.FromImage(chart))
                indicator.Plot(graphics, new Rectangle(0, 0, 300, 200), 0, 100);
            // On row 200 - 30 - 18 = 152, x 1 stays fully transparent and x 2 holds the logo's
            // top-left pixel, so the logo is drawn from x 2.
            Assert.Equal(0, chart.GetPixel(1, 200 - 30 - 18).ToArgb());
            Assert.Equal(logo.GetPixel(0, 0), chart.GetPixel(2, 200 - 30 - 18));
            indicator.Remove();
            // Remove is expected to take the logo control off the panel.
            Assert.Empty(indicator.ChartControl.ChartPanel.Controls);
        }
    }

    [Fact]
    public void NoLogoToBeHad()
    {
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        // FreePort gives a port with nothing listening, so no logo can be fetched through the
        // proxy.
        jallaZa indicator = OnChart(new jallaZa(), FreePort());
        Assert.Contains("Logo does not exist or OS make-up not supported.", output.ToString());
        Assert.Empty(indicator.ChartControl.ChartPanel.Controls);
        indicator.AddBar(10, 8, 9);
        // The ADX is still computed after the failed download.
        Assert.Equal(50, indicator.Value[0]);
    }

    [Fact]
    public void LogoClickOpensCaltanex()
    {
        jallaZa indicator = OnChart(new jallaZa(), port);
        Control logo = indicator.ChartControl.ChartPanel.Controls[0];
        // OnClick is protected, so it is reached by reflection, and anything it throws comes
        // wrapped in TargetInvocationException.
        MethodInfo click = typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic);
        // Mono here has no URL handler: Process.Start of the site throws, where Windows opens the browser
        Exception opened = Assert.Throws<TargetInvocationException>(() => click.Invoke(logo, new object[] { EventArgs.Empty }));
        Assert.IsType<Win32Exception>(opened.InnerException);
        indicator.Remove();
        // After Remove, the test fails if a click throws.
        click.Invoke(logo, new object[] { EventArgs.Empty });
    }

    [Fact]
    public void LicenceLookupAsksCaltanex()
    {
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        // The stub server answers /index.php with "refused", and 122682 comes back as the pid
        // field of the query.
        Assert.Equal("refused", new jallaZa().getLL(122682));
        // The stub server prints each request URL to the console captured here, which lets the
        // query string be checked.
        Assert.Contains("check=a013a3496a354e780841fcd4043dc6cf&mid=" + NinjaTrader.License.MachineId + "&pid=122682", output.ToString());
    }
}
