/*
 * Computes an Average Directional Index line for a NinjaTrader chart and tints each bar's
 * background by where that line sits among three configurable levels. OnBarUpdate turns each bar
 * into true-range and directional-movement series, sums them over the first Period bars, smooths
 * them after that, and derives the plotted value. A bar counter kept across calls chooses between
 * the trending and trend-end colors. OnStartUp copies the level properties into the reference
 * lines and, when a chart exists, loads a logo and a click panel, which Plot draws and
 * OnTermination removes. XmlColor and the two string helpers let colors persist in saved settings.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using System.Net;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;
#endregion

// This namespace holds all indicators and is required. Do not change it.
namespace NinjaTrader.Indicator
{
    /// <summary>
    /// The Average Directional Index measures the strength of a prevailing trend as well as whether
    /// movement exists in the market. The ADX is measured on a scale of 0  100. A low ADX value (generally
    /// less than 20) can indicate a non-trending market with low volumes whereas a cross above 20 may
    /// indicate the start of a trend (either up or down). If the ADX is over 40 and begins to fall, it
    /// can indicate the slowdown of a current trend. 
    /// </summary>
    [Description("The Average Directional Index measures the strength of a prevailing trend as well as whether movement exists in the market. The ADX is measured on a scale of 0  100. A low ADX value (generally less than 20) can indicate a non-trending market with low volumes whereas a cross above 20 may indicate the start of a trend (either up or down). If the ADX is over 40 and begins to fall, it can indicate the slowdown of a current trend.")]
    public class jallaZa : Indicator
    {
        #region Caltanex Generic Indicator Header V2 2012-07-06
        private const int productId = 122682;                                                          // Product ID on Caltanex
        private string productAccessKey = @"a0547b6af2c35f9ed32a93ac87d1adbb";                         // Key to identify distributor, licensing Caltanex only
        
        #region Methods
        /// <summary>
        /// Unhooks the click handler and takes the panel off the chart panel. If logoSetup never
        /// built the panel, hit is null, the access throws, and the catch ignores it.
        /// </summary>
        protected override void OnTermination()                                                         // DO NOT OVERRIDE THIS FUNCTION, USE OnTerminationUsr()
		{
			try
			{// This handles error where chart is closed before indicator can remove objects.
				if (ChartControl == null) { return; }
                hit.Click -= new EventHandler(OpenLogoURL);                                            // "Logo" URL
				ChartControl.ChartPanel.Controls.Remove(hit);
			} catch (Exception) { /* ignore as it is */ }
		}
        // Logo Code Start ================================================================================================================================
		public void logoSetup()
		{
			WebClient client = null;
			// The ShortLogo branch below sets the path again, so that branch decides the final
			// file name in the user data folder.
			String logoLocation = NinjaTrader.Cbi.Core.UserDataDir + "caltanex.logo.png";
            if (ShortLogo)
            {
                logoLocation = NinjaTrader.Cbi.Core.UserDataDir + @"caltanex.short.png";             // For narrow indicator panels
            }
            else
            {
                logoLocation = NinjaTrader.Cbi.Core.UserDataDir + @"caltanex.logo.png";              // For normal indicator panels
            }
			try
			{
                // The image is downloaded only when the file is missing, so later starts reuse the
                // saved copy. A failed download throws into the catch below, and then no panel is
                // made.
                if (!File.Exists(logoLocation))
                {
                    client = new WebClient();
                    if (ShortLogo)
                    {
				        client.DownloadFile(@"http://www.caltanex.com/download/caltanex-short.png", logoLocation);
                    }
                    else
                    {
              	        client.DownloadFile(@"http://www.caltanex.com/download/caltanex-logo.png", logoLocation);
                    }
                }
                // If any later step throws, logo may already be set, so Plot still draws the image
                // even though no click panel was added.
                logo = Image.FromFile(logoLocation);
                hit = new hitPanel();
                hit.Height = logo.Height;
                hit.Width = logo.Width;
                // The panel sits 80 pixels above the chart panel's bottom edge at the far left,
                // and the bottom-left anchor keeps that spacing when the chart is resized.
                System.Drawing.Rectangle r = ChartControl.ChartPanel.Bounds;
                hit.Top = r.Bottom - logo.Height-80;
                hit.Left = 1;
                hit.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
                hit.Click += new EventHandler(OpenLogoURL);                                             // "Logo" URL
                ChartControl.ChartPanel.Controls.Add(hit);
			}
			catch (Exception) { Print("Logo does not exist or OS make-up not supported."); }
		}

        /// <summary>
        /// Draws the logo, if one loaded, 2 pixels from the left and 18 pixels above the bottom of
        /// the plot bounds, then lets the base class draw the indicator over it.
        /// </summary>
        public override void Plot(Graphics g, Rectangle bounds, double min, double max)
        {
            if (logo != null)
			{
				g.DrawImage(logo, 2, bounds.Bottom - logo.Height-18, logo.Width, logo.Height);
			}
			base.Plot(g, bounds, min, max);
		}
        // Logo Code End ==================================================================================================================================
		void OpenLogoURL(object sender, EventArgs e)
        {
            // Passes the address and a separate argument string of tracking parameters to the
            // shell, which opens them with the default handler.
            Process.Start(@"http://www.caltanex.com/", "&utm_source=ninja&utm_medium=indicatorbutton&utm_campaign=internalreferral");
        }

        /// <summary>
        /// Sends the access key, the machine identifier from License and the given product number
        /// as query parameters and returns the raw reply text unparsed. Network errors are not
        /// caught here, so they reach the caller. The parameter hides the constant of the same
        /// name, so the caller's value is what gets sent.
        /// </summary>
        public string getLL(int productId)
        {
            WebClient client = new WebClient();
            String checkLL = "";
            checkLL = client.DownloadString(@"http://www.caltanex.com/index.php?route=product/product/info&check=" + productAccessKey + @"&mid=" + License.MachineId + @"&pid=" + productId);
            return checkLL;
        }
        #endregion
        #endregion

        /// <summary>
        /// Adds the lines in the order OnStartUp indexes them: trending, non-trending, trend end.
        /// OnStartUp replaces the level values given here with the properties. Each series is bound
        /// to this indicator, so it holds one value per bar.
        /// </summary>
        protected override void Initialize()
        {
            Add(new Plot(new Pen(Color.Lime, 2), "ADX"));
            Add(new Line(Color.MediumSeaGreen, 80.0, "Trending"));
            Add(new Line(Color.Black, 20.0, "NonTrending"));
            Add(new Line(Color.Blue, 35.0, "TrendEnd"));

            dmPlus = new DataSeries(this);
            dmMinus = new DataSeries(this);
            diPlus = new DataSeries(this);
            diMinus = new DataSeries(this);
            atr = new DataSeries(this);
            tr = new DataSeries(this);
        }
        private DataSeries dmPlus, dmMinus, diPlus, diMinus, atr, tr;
        private Image logo; private hitPanel hit;
        /// <summary>
        /// Counts bars since the value last rose while below TrendEndLevel. It keeps its count
        /// across OnBarUpdate calls and starts at zero.
        /// </summary>
        int trendEndBarCount;
        private bool ShortLogoUsr=false;
        protected override void OnBarUpdate()
        {
            double trueRange = High[0] - Low[0];

            // The first bar has no previous close, so there is no directional movement and the
            // average range is just this bar's span. The value starts at the midpoint 50, which
            // gives later smoothing a previous value.
            if (CurrentBar == 0)
            {
                tr.Set(trueRange);
                dmPlus.Set(0);
                dmMinus.Set(0);
                diPlus.Set(dmPlus[0]);
                diMinus.Set(dmMinus[0]);
                atr.Set(tr[0]);
                Value.Set(50);
            }
            else
            {
                // True range stretches the bar's span to cover a gap from the previous close. For
                // example, High 105, Low 100 and previous close 98 give max(2, 5, 7) = 7.
                tr.Set(Math.Max(Math.Abs(Low[0] - Close[1]), Math.Max(trueRange, Math.Abs(High[0] - Close[1]))));
                // Only the larger of the up move and the down move counts, and only when it is
                // positive. For example, High 105 vs 103 and Low 100 vs 99 give up 2 and down -1,
                // so dmPlus is 2 and dmMinus is 0. Equal moves give zero to both.
                dmPlus.Set(High[0] - High[1] > Low[1] - Low[0] ? Math.Max(High[0] - High[1], 0) : 0);
                dmMinus.Set(Low[1] - Low[0] > High[0] - High[1] ? Math.Max(Low[1] - Low[0], 0) : 0);

                // Over the first Period bars the three series are plain running sums. After that,
                // each drops one Period-th of its previous total before adding the new bar: with
                // Period 10, a total of 50 plus a new 5 stays 50.
                if (CurrentBar < Period)
                {
                    atr.Set(atr[1] + tr[0]);
                    diPlus.Set(diPlus[1] + dmPlus[0]);
                    diMinus.Set(diMinus[1] + dmMinus[0]);
                }
                else
                {
                    atr.Set(atr[1] - atr[1] / Period + tr[0]);
                    diPlus.Set(diPlus[1] - diPlus[1] / Period + dmPlus[0]);
                    diMinus.Set(diMinus[1] - diMinus[1] / Period + dmMinus[0]);
                }

                // diPlus, diMinus and atr are built with the same sums and smoothing, so their
                // ratio is a percentage however many bars have gone in. A zero range gives zero
                // instead of a division by zero.
                double PlusDI = 100 * (atr[0] == 0 ? 0 : diPlus[0] / atr[0]);
                double MinusDI = 100 * (atr[0] == 0 ? 0 : diMinus[0] / atr[0]);

                double diff = Math.Abs(PlusDI - MinusDI);
                double sum = PlusDI + MinusDI;

                // The value is a Period-weighted running average of 100*diff/sum. For example,
                // Period 10, previous value 30, PlusDI 30 and MinusDI 10 give 100*20/40 = 50, then
                // (9*30 + 50)/10 = 32. When both indexes are zero, the value resets to 50 instead
                // of averaging.
                Value.Set(sum == 0 ? 50 : ((Period - 1) * Value[1] + 100 * diff / sum) / Period);
            }

            // Coloring waits until the value series has two entries, so that Value[1] exists for
            // the rising test.
            if (Value.Count >= 2)
            {
                // The count goes up before the reset test, so the bar that triggers a reset ends
                // at zero. With TrendEndBars 5, the next four bars keep TrendingColor and the
                // fifth switches to TrendEndColor, unless another rising bar below TrendEndLevel
                // comes first.
                trendEndBarCount++;
                if (Value[0] < TrendEndLevel && Value[0] > Value[1])
                    trendEndBarCount = 0;

                if (Value[0] > NonTrendingLevel)
                {
                    // Above TrendingLevel the method returns early, so no color is assigned to
                    // those bars.
                    if (Value[0] > TrendingLevel)
                        return;

                    if (trendEndBarCount < TrendEndBars)
                        BackColor = TrendingColor;
                    else
                    {
                        BackColor = TrendEndColor;
                    }
                }
                else
                    BackColor = NonTrendingColor;
            }
        }

        /// <summary>
        /// Copies the level properties into the lines, so the drawn lines match the thresholds
        /// OnBarUpdate tests. The logo and click panel need a chart panel, so without a chart
        /// control only the line values are set.
        /// </summary>
        protected override void OnStartUp()
        {
            Lines[0].Value = TrendingLevel;
            Lines[1].Value = NonTrendingLevel;
            Lines[2].Value = TrendEndLevel;
            if ((ChartControl != null))	// preventer for version 6.0.2
			{
				logoSetup(); 							// Only run the following code ONCE.
			}
            else { return; }
        }
        #region Properties

        /// <summary>
        /// Read only in logoSetup, where it picks the narrow image file and its download.
        /// </summary>
        [Description("")]                                                                      // Caltanex Naming Convention: "#Var" or "_Var"
        [GridCategory("\tCaltanex")]
        public bool ShortLogo                                                                  // Caltanex Naming Convention: "#Var" or "_Var"
        {
            get { return ShortLogoUsr; }
            set { ShortLogoUsr = value; }
        }

        [GridCategory("Parameters")]
        [Description("")]
        public int TrendEndBars
        {
            get { return trendEndBars; }
            // The four integer setters clamp input to at least 1, so zero or negative entries
            // become 1. They do not enforce any order among the levels.
            set { trendEndBars = Math.Max(1, value); }
        }

        [GridCategory("Parameters")]
        [Description("")]
        public int TrendEndLevel
        {
            get { return trendEndLevel; }
            set { trendEndLevel = Math.Max(1, value); }
        }

        [GridCategory("Parameters")]
        [Description("")]
        public int NonTrendingLevel
        {
            get { return nonTrendingLevel; }
            set { nonTrendingLevel = Math.Max(1, value); }
        }

        [Description("")]
        [GridCategory("Parameters")]
        public int TrendingLevel
        {
            get { return trendingLevel; }
            set { trendingLevel = Math.Max(1, value); }
        }

        /// <summary>
        /// XmlElement makes the serializer write this color through XmlColor, using its implicit
        /// conversions in both directions.
        /// </summary>
        [Description("")]
        [GridCategory("Colors")]
        [XmlElement(Type = typeof(XmlColor))]
        public Color TrendEndColor
        {
            get { return trendEndColor; }
            set { trendEndColor = value; }
        }

        [Description("")]
        [GridCategory("Colors")]
        [XmlElement(Type = typeof(XmlColor))]
        public Color TrendingColor
        {
            get { return trendingColor; }
            set { trendingColor = value; }
        }

        [Description("")]
        [GridCategory("Colors")]
        [XmlElement(Type = typeof(XmlColor))]
        public Color NonTrendingColor
        {
            get { return nonTrendingColor; }
            set { nonTrendingColor = value; }
        }

        [Description("Numbers of bars used for calculations")]
        [GridCategory("Parameters")]
        public int Period
        {
            get { return period; }
            // The clamp to at least 1 also keeps the divisions by Period in OnBarUpdate from
            // dividing by zero.
            set { period = Math.Max(1, value); }
        }

        #region Properties storage

        private int period = 10;
        private int trendEndBars = 5;
        private int trendEndLevel = 40;
        private int nonTrendingLevel = 20;
        private int trendingLevel = 80;
        private Color trendEndColor = Color.Violet;
        private Color trendingColor = Color.Blue;
        private Color nonTrendingColor = Color.Orange;
        #endregion

        // Used to serialize Colors

        private string ColorToString(Color c)
        {
            // Stores a color as its packed ARGB integer in decimal, which StringToColor reverses;
            // opaque black is -16777216. A non-numeric string makes Convert.ToInt32 throw.
            return c.ToArgb().ToString();
        }

        private Color StringToColor(string c)
        {
            return Color.FromArgb(Convert.ToInt32(c));
        }

        #endregion
    
    
    
    
        /// <summary>
        /// Click target placed at the chart's lower left. It paints no background and uses a
        /// transparent extended style, so the chart behind it stays visible.
        /// </summary>
        public class hitPanel : System.Windows.Forms.Panel
        {
	       public hitPanel()
	       {}
	       protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pevent)
	       {}		// do nothing to reduce control flicker.
	       protected override CreateParams CreateParams
	       {
		      get {
					  CreateParams cp = base.CreateParams;
                      cp.ExStyle |= 32;     // WS_EX_TRANSPARENT
					  return cp;
				  }
	       }
        }
    
    
        // Used to serialize Colors

        public class XmlColor
        {
            /// <summary>
            /// Wraps a Color for XML: Web holds the color as an HTML color string, and Alpha is
            /// written only when below 255, so an opaque color saves as one attribute.
            /// </summary>
            Color c = Color.Black;

            public XmlColor() { }
            public XmlColor(Color c) { this.c = c; }

            public Color ToColor() { return c; }

            public void FromColor(Color c) { this.c = c; }

            public static implicit operator Color(XmlColor x)
            {
                return x.ToColor();
            }

            public static implicit operator XmlColor(Color c)
            {
                return new XmlColor(c);
            }

            [XmlAttribute]
            public string Web
            {
                get
                {
                    return System.Drawing.ColorTranslator.ToHtml(c);
                }
                set
                {
                    try
                    {

                        // Alpha is read from the color already held, so an alpha set earlier is
                        // kept when the HTML string is applied. An unparsable string falls back to
                        // opaque black.
                        if (Alpha == 255)
                        {
                            c = System.Drawing.ColorTranslator.FromHtml(value);
                        }
                        else
                        {
                            c = Color.FromArgb(Alpha, System.Drawing.ColorTranslator.FromHtml(value));
                        }
                    }
                    catch (Exception)
                    {
                        c = Color.Black;
                    }
                }
            }

            [XmlAttribute]
            public byte Alpha
            {
                get
                {
                    return c.A;
                }
                set
                {
                    // Color.FromArgb(value, c) keeps the red, green and blue of the current color
                    // and replaces only alpha. The check skips rebuilding when alpha is unchanged.
                    if (value != c.A)
                    {
                        c = Color.FromArgb(value, c);
                    }
                }
            }

            /// <summary>
            /// XmlSerializer calls this by its naming convention to decide whether to write Alpha.
            /// </summary>
            public bool ShouldSerializeAlpha()
            {
                return Alpha < 255;
            }
        }
    }
}
