/*
 * Tests for AcmeZigZag. The tests cover the swing points it writes into Value, and the reversal
 * threshold in points or percent. They also cover the high/low mode, the painted labels and lines,
 * scale widening, the magnitude error text and the CSV export of swings. Points replays every bar
 * as historical and lists each bar whose Value holds a valid plot, as "bar price". The default
 * instrument has a tick of 0.25, which the tick counts in the labels follow.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using HostStandIn;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Indicator;
using Xunit;

namespace AcmeIndicators.Tests
{
	public class ZigZagTests
	{
		/// <summary>
		/// Each close in Host.Closes lands one minute after the last, so bar i closes at Open plus
		/// i minutes.
		/// </summary>
		static readonly DateTime Open = Host.Day.AddHours(9).AddMinutes(31);
		/// <summary>
		/// Swings of 103 at bar 3, 100 at bar 6 and 104 at bar 10.
		/// </summary>
		static readonly double[] Swings = { 100, 101, 102, 103, 102, 101, 100, 101, 102, 103, 104, 103 };

		/// <summary>
		/// The swing points held in Value, as "bar price".
		/// </summary>
		static List<string> Points(AcmeZigZag zigZag, IEnumerable<MarketDataEventArgs> data)
		{
			ReplayChart chart = Host.Start(zigZag, data, DateTime.MaxValue);
			Host.NoErrors(chart);
			return Enumerable.Range(0, chart.BarsArray[0].Count).Where(i => zigZag.Value.IsValidPlot(i)).Select(i => i + " " + zigZag.Value.Get(i)).ToList();
		}

		[Fact]
		public void ComputesAndPaintsNothingWithoutALicence()
		{
			AcmeZigZag zigZag = new AcmeZigZag();
			// Without a licence nothing is computed: refID stays 0, Value is empty, the bitmap
			// stays white and Summary says so.
			ReplayChart chart = Host.Start(zigZag, Host.Closes(Open, Swings), DateTime.MaxValue, licensed: false);
			Bitmap bitmap = chart.Paint(200, 100);

			Assert.Equal(0, Host.Get<long>(zigZag, "refID"));
			Assert.DoesNotContain(Enumerable.Range(0, Swings.Length), i => zigZag.Value.IsValidPlot(i));
			Assert.Equal(200 * 100, Host.Count(bitmap, Color.White, 0));
			Assert.Contains("No licence", zigZag.Summary);
			Host.NoErrors(chart);
		}

		[Fact]
		public void HoldsTheSwingsInValue()
		{
			// The starting close of 100 at bar 0 is not listed; only the three turns are.
			Assert.Equal(new[] { "3 103", "6 100", "10 104" }, Points(new AcmeZigZag(), Host.Closes(Open, Swings)));
		}

		[Fact]
		public void ReversesOnlyBeyondTheSwingValueInPointsOrPercent()
		{
			// The leg from 100 to 102 is exactly 2, not beyond SwingValue 2, so no point is
			// marked.
			Assert.Empty(Points(new AcmeZigZag { SwingValue = 2 }, Host.Closes(Open, 100, 100, 100, 101, 102, 101, 100.5)));
			// A leg to 102.25 is 2.25, beyond 2, so the top at bar 4 becomes a point.
			Assert.Equal(new[] { "4 102.25" }, Points(new AcmeZigZag { SwingValue = 2 }, Host.Closes(Open, 100, 100, 100, 101, 102.25, 101, 100.5)));

			var data = Host.Closes(Open, 200, 200, 200, 201, 203, 201, 200);
			Assert.Equal(new[] { "4 203" }, Points(new AcmeZigZag { SwingValue = 2 }, data));
			// 200 to 203 is 1.5 percent: not beyond 2 percent, but beyond 1 percent on the next
			// line.
			Assert.Empty(Points(new AcmeZigZag { SwingValue = 2, SwingType = AZZSwingType.Percent }, data));
			Assert.Equal(new[] { "4 203" }, Points(new AcmeZigZag { SwingValue = 1, SwingType = AZZSwingType.Percent }, data));
		}

		[Fact]
		public void ExtendsTheLegAtANewExtremeAndReadsHighsAndLowsWhenAsked()
		{
			// 104 at bar 5 extends the up-leg from 103, so the point moves to bar 5 instead of
			// marking 103.
			Assert.Equal(new[] { "5 104" }, Points(new AcmeZigZag { SwingValue = 2 }, Host.Closes(Open, 100, 100, 100, 103, 102, 104, 103, 102.5)));

			// Flat closes, with a high of 103 at bar 3.
			var spike = Enumerable.Range(0, 7).SelectMany(i => Host.Bar(Open.AddMinutes(i), 100, i == 3 ? 103 : 100.25, 99.75, 100));
			Assert.Empty(Points(new AcmeZigZag { SwingValue = 2 }, spike));
			// From the lows of 99.75, the high of 103 is a 3.25 leg; the next low of 99.75 is a
			// 3.25 fall, so it is marked too.
			Assert.Equal(new[] { "3 103", "4 99.75" }, Points(new AcmeZigZag { SwingValue = 2, UseHighLow = true }, spike));
		}

		/// <summary>
		/// The swings, then a bar with long wicks and flat bars, so that the labels have room.
		/// </summary>
		static readonly IEnumerable<MarketDataEventArgs> Labelled = Host.Closes(Open, Swings)
			.Concat(Host.Bar(Open.AddMinutes(12), 103, 110, 96, 103.5)).Concat(Host.Closes(Open.AddMinutes(13), 103.5, 103.5, 103.5, 103.5));

		static Font LabelFont()
		{
			// Labels are drawn in 8-pixel Segoe UI.
			return new Font("Segoe UI", 8, FontStyle.Regular, GraphicsUnit.Pixel);
		}

		[Fact]
		public void JoinsAndLabelsTheSwings()
		{
			AcmeZigZag zigZag = new AcmeZigZag { ZZHColor = Color.Blue, ZZLColor = Color.Green, LineColor = Color.Red };
			ReplayChart chart = Host.Start(zigZag, Labelled, DateTime.MaxValue);
			Bitmap bitmap = chart.Paint(200, 200);

			// Low label: marker above, then 103 down to 100 = 3 points = 12 ticks of 0.25, over 3
			// bars and 3 minutes.
			Point low = Host.FindText(bitmap, "\u25B5\n12t (3b/3m)", LabelFont(), Color.Green, Host.Centre()).Single();
			// High label: 100 up to 104 = 16 ticks over 4 bars, with the marker below the text.
			Point high = Host.FindText(bitmap, "\n16t (4b/4m)\n\u25BF", LabelFont(), Color.Blue, Host.Centre()).Single();
			Func<int, int> x = i => chart.ChartControl.GetXByBarIdx(chart.BarsArray[0], i);
			Assert.InRange(low.X, x(6) - 30, x(6));
			Assert.InRange(high.X, x(10) - 30, x(10));
			Assert.True(high.Y < low.Y);
			// The segment from bar 6 to bar 10 runs through the middle of its span.
			int midY = (chart.ChartControl.GetYByValue(zigZag, 100) + chart.ChartControl.GetYByValue(zigZag, 104)) / 2;
			// Bar 8 lies halfway between bars 6 and 10, so the red segment crosses it near the
			// middle of 100 and 104.
			Assert.Contains(Enumerable.Range(midY - 2, 5), y => bitmap.GetPixel(x(8), y).R > 200 && bitmap.GetPixel(x(8), y).G < 150);
			Assert.False(chart.Texts.ContainsKey("AZZMagnitudeError"));
			Host.NoErrors(chart);

			// A dotted line leaves gaps in the same path.
			ReplayChart dotted = Host.Start(new AcmeZigZag { ZZHColor = Color.Blue, ZZLColor = Color.Green, LineColor = Color.Red, LineStyle = DashStyle.Dot }, Labelled, DateTime.MaxValue);
			// The dotted line paints at least one red pixel and at most three quarters of the
			// solid line's count.
			Assert.InRange(Host.Count(dotted.Paint(200, 200), Color.Red, 100), 1, Host.Count(bitmap, Color.Red, 100) * 3 / 4);
			Host.NoErrors(dotted);

			// Like swings in cents, on a tick of 0.01: the low's leg of 0.29 is 29 ticks.
			var cents = Host.Closes(Open, 100, 100.1, 100.2, 100.29, 100.2, 100.1, 100, 100.1, 100.2, 100.3, 100.4, 100.3).Concat(Host.Bar(Open.AddMinutes(12), 100.3, 101, 99.6, 100.35))
				.Concat(Host.Closes(Open.AddMinutes(13), 100.35, 100.35, 100.35, 100.35));
			ReplayChart cent = Host.Start(new AcmeZigZag { SwingValue = 0.05, ZZLColor = Color.Green }, cents, DateTime.MaxValue,
				instrument: new Instrument("ES 03-26", new MasterInstrument(0.01, Host.Rth)));
			// The low's leg is 100.29 down to 100.00, over bars 3 to 6.
			Assert.Single(Host.FindText(cent.Paint(200, 200), "\u25B5\n29t (3b/3m)", LabelFont(), Color.Green, Host.Centre()));
			Host.NoErrors(cent);
		}

		[Fact]
		public void LabelsPointsAndPricesWithoutMarkersAndWidensTheScale()
		{
			AcmeZigZag zigZag = new AcmeZigZag { ZZHColor = Color.Blue, ZZLColor = Color.Green, SwingSizeDisplay = AZZSizeDisplay.Points, ShowPrice = true, ShowMarker = false };
			ReplayChart chart = Host.Start(zigZag, Labelled, DateTime.MaxValue);
			Bitmap bitmap = chart.Paint(200, 200);

			Assert.Single(Host.FindText(bitmap, "\n3p (3b/3m)\n100.00", LabelFont(), Color.Green, Host.Centre()));
			// ShowPrice puts the price below a low's text and above a high's; the sizes read 3p
			// and 4p in points.
			Assert.Single(Host.FindText(bitmap, "104.00\n4p (4b/4m)", LabelFont(), Color.Blue, Host.Centre()));

			double min = 101.5, max = 102;
			zigZag.GetMinMaxValues(chart.ChartControl, ref min, ref max);
			// The scale widens from 101.5 to 102 out to the swing prices 100 and 104.
			Assert.Equal(Tuple.Create(100.0, 104.0), Tuple.Create(min, max));
			Host.NoErrors(chart);
		}

		[Fact]
		public void SaysWhenTheMagnitudeIsTooLargeToPlot()
		{
			ReplayChart chart = Host.Start(new AcmeZigZag { SwingValue = 50 }, Host.Closes(Open, Swings), DateTime.MaxValue);
			chart.Paint(200, 200);

			// No leg in the data comes near SwingValue 50, and painting then shows the error text
			// under the key "AZZMagnitudeError".
			Assert.Contains("too large to plot", chart.Texts["AZZMagnitudeError"].Item1);
			Host.NoErrors(chart);
		}

		[Fact]
		public void ExportsTheHistoricalSwingsOnTheFirstPaint()
		{
			AcmeZigZag zigZag = new AcmeZigZag { ExportSwingStatistics = true, FieldSeparatorString = ";" };
			// The folder is removed afterwards only if the test created it.
			bool folderExisted = Directory.Exists(zigZag.ExportSwingFolder);
			string file = zigZag.ExportSwingFolder + AcmeUtils.FileNameFor("ES 03-26-0.5Points", "RTH", Host.OneMinute);
			try
			{
				ReplayChart chart = Host.Start(zigZag, Host.Closes(Open, Swings), DateTime.MaxValue);
				chart.Paint(200, 200);

				Func<int, string> time = i => Open.AddMinutes(i).ToShortDateString() + ";" + Open.AddMinutes(i).ToShortTimeString();
				// One row per swing after the first, with the chosen separator and CRLF line ends.
				// The low at bar 6 has size 3 over 3 bars and 3 minutes; the high at bar 10 has
				// size 4 over 4 bars and 4 minutes.
				Assert.Equal("SWING DATE;SWING TIME;TYPE;PRICE;SIZE;BARS;MINUTES\r\n"
					+ time(6) + ";Low;" + 100.ToString("F2") + ";" + 3.ToString("F2") + ";3;3\r\n"
					+ time(10) + ";High;" + 104.ToString("F2") + ";" + 4.ToString("F2") + ";4;4\r\n", File.ReadAllText(file));
				Host.NoErrors(chart);
			}
			finally
			{
				File.Delete(file);
				if (!folderExisted)
					Directory.Delete(zigZag.ExportSwingFolder);
			}
		}
	}
}
