using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using HostStandIn;
using NinjaTrader.Data;
using NinjaTrader.Indicator;
using Xunit;

namespace AcmeIndicators.Tests
{
	[Collection("Sound files")]
	public class FractalsTests
	{
		static readonly DateTime Open = Host.Day.AddHours(9).AddMinutes(31);
		/// <summary>
		/// Highs with a peak of 20 at bar 7; each bar's low is two below its high.
		/// </summary>
		static readonly double[] Peak = { 10, 11, 12, 13, 14, 15, 16, 20, 16, 15, 14, 13, 12, 11, 10 };

		static IEnumerable<MarketDataEventArgs> Bars(params double[] highs)
		{
			// Each bar opens and closes at h - 1, with a high of h and a low of h - 2.
			return highs.SelectMany((h, i) => Host.Bar(Open.AddMinutes(i), h - 1, h, h - 2, h - 1));
		}

		/// <summary>
		/// A bar of the given range after the others.
		/// </summary>
		static IEnumerable<MarketDataEventArgs> Then(int index, double high, double low)
		{
			return Host.Bar(Open.AddMinutes(index), low, high, low, high);
		}

		/// <summary>
		/// The fractals by anchor bar: type, price and the bar that covered it, if any.
		/// </summary>
		static List<string> Fractals(AcmeFractals fractals)
		{
			return Host.Get<IDictionary>(fractals, "fractals").Values.Cast<object>().Select(f => Host.Get<int>(f, "AnchorBar") + " "
				+ Host.Get<object>(f, "Type") + " " + Host.Get<double>(f, "Price") + (Host.Get<bool>(f, "IsNaked") ? "" : " to " + Host.Get<int>(f, "TerminationBar")))
				.OrderBy(f => f).ToList();
		}

		static ReplayChart Run(AcmeFractals fractals, IEnumerable<MarketDataEventArgs> data, DateTime? liveFrom = null)
		{
			ReplayChart chart = Host.Start(fractals, data, liveFrom ?? DateTime.MaxValue);
			Host.NoErrors(chart);
			return chart;
		}

		[Fact]
		public void FindsAPeakPeriodBarsLaterAndKeepsItOnce()
		{
			AcmeFractals early = new AcmeFractals();
			Run(early, Bars(Peak.Take(10).ToArray()));
			// With every bar closed before the peak has enough bars after it, no fractal is kept.
			Assert.Empty(Fractals(early));

			// Live, bar 10 is calculated on each of its prints.
			AcmeFractals fractals = new AcmeFractals();
			Run(fractals, Bars(Peak.Take(11).ToArray()), Open.AddMinutes(9).AddSeconds(1));
			Assert.Equal(new[] { "7 Peak 20" }, Fractals(fractals));

			// A later print of bar 10 above the peak takes it back.
			AcmeFractals broken = new AcmeFractals();
			Run(broken, Bars(Peak.Take(10).ToArray()).Concat(Then(10, 21, 12)), Open.AddMinutes(9).AddSeconds(1));
			Assert.Empty(Fractals(broken));
		}

		[Fact]
		public void TakesTheNewestBarOfAFlatTopOrBottom()
		{
			AcmeFractals top = new AcmeFractals();
			Run(top, Bars(10, 11, 12, 13, 14, 15, 16, 20, 20, 16, 15, 14, 13, 12, 11));
			Assert.Equal(new[] { "8 Peak 20" }, Fractals(top));

			AcmeFractals bottom = new AcmeFractals();
			Run(bottom, Bars(20, 19, 18, 17, 16, 15, 14, 10, 10, 10, 14, 15, 16, 17, 18));
			// Lows are highs less two, so a flat bottom of highs at 10 is a valley of 8 on its
			// newest bar.
			Assert.Equal(new[] { "9 Valley 8" }, Fractals(bottom));

			// Period 2 reads a flat top up to seven bars back.
			AcmeFractals two = new AcmeFractals { Period = 1 };
			Run(two, Bars(10, 12, 11, 12, 12, 10, 9, 8, 9, 10));
			Assert.Equal(new[] { "7 Valley 6" }, Fractals(two));
		}

		[Fact]
		public void ALaterBarReachingTheLevelCoversItAndAGapOnlyWithoutExtending()
		{
			// Bar 15 gaps clear over the peak of 20 (low 25); bar 16 trades through it, from 19 to
			// 21.
			var data = Bars(Peak).Concat(Then(15, 27, 25)).Concat(Then(16, 21, 19));

			AcmeFractals extending = new AcmeFractals();
			Run(extending, data);
			// When extending through gaps, only bar 16, whose range holds 20, covers the peak.
			Assert.Equal(new[] { "7 Peak 20 to 16" }, Fractals(extending));
			// A covered fractal leaves the naked list.
			Assert.Empty(Host.Get<IDictionary>(extending, "nakedFractals"));

			AcmeFractals gapping = new AcmeFractals { ExtendThroughGaps = false };
			Run(gapping, data);
			// Without extending, the gap bar above the level covers it.
			Assert.Equal(new[] { "7 Peak 20 to 15" }, Fractals(gapping));
		}

		[Fact]
		public void PlaysThePeakAndValleySoundsOnLiveCovers()
		{
			// A valley of 4 at bar 18 after the peak; bar 22 reaches both.
			var data = Bars(Peak.Concat(new double[] { 9, 8, 7, 6, 7, 8, 9 }).ToArray()).Concat(Then(22, 21, 3));
			// Bar 22 comes live, so its covers happen while the indicator is running and may
			// sound.
			DateTime live = Open.AddMinutes(21).AddSeconds(1);
			using (Host.Sound peak = new Host.Sound("FractalPeakCovered.wav"))
			using (Host.Sound valley = new Host.Sound("FractalValleyCovered.wav"))
			{
				AcmeFractals fractals = new AcmeFractals { PeakCoveredSound = "FractalPeakCovered.wav", ValleyCoveredSound = "FractalValleyCovered.wav" };
				Run(fractals, data, live);

				Assert.Equal(new[] { "18 Valley 4 to 22", "7 Peak 20 to 22" }, Fractals(fractals));
				Assert.True(peak.Played);
				Assert.True(valley.Played);
			}
			using (Host.Sound none = new Host.Sound("None"))
			{
				Run(new AcmeFractals { PeakCoveredSound = "None", ValleyCoveredSound = "None" }, data, live);
				// "None" turns the sound off rather than naming a file.
				Assert.False(none.Played);
			}
		}

		static AcmeFractals Coloured()
		{
			return new AcmeFractals { PeakColorColor = Color.Blue, NakedPeakColor = Color.Red, LineOpacity = 255 };
		}

		[Fact]
		public void PaintsMarkersPricesAndLinesToTheEdgeOrTheCoveringBar()
		{
			AcmeFractals naked = Coloured();
			ReplayChart chart = Run(naked, Bars(Peak).Concat(Then(15, 27, 25)));
			Bitmap bitmap = chart.Paint(200, 200);

			int x = chart.ChartControl.GetXByBarIdx(chart.BarsArray[0], 7), y = chart.ChartControl.GetYByValue(naked, 20);
			Font font = new Font("Segoe UI", 8.5f, FontStyle.Regular, GraphicsUnit.Pixel);
			List<Point> prices = Host.FindText(bitmap, "20.00", font, Color.Blue);
			// One price is at the marker and one at the right edge while the peak is naked.
			Assert.Equal(2, prices.Count);
			Assert.InRange(prices.Min(p => p.X), x - 15, x);
			Assert.InRange(prices.Max(p => p.X), 170, 200);
			// The marker sits 12 pixels above the level in the peak color.
			Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(x, y - 12).ToArgb());
			Func<Bitmap, int, int, bool> red = (b, row, i) => b.GetPixel(i, row).R > 200 && b.GetPixel(i, row).G < 200;
			// The naked line runs red from just past the anchor bar to the right side.
			Assert.True(Enumerable.Range(x + 3, 160 - x).All(i => red(bitmap, y, i)));

			var covered = Bars(Peak).Concat(Then(15, 21, 19)).Concat(Then(16, 15, 13));
			ReplayChart coveredChart = Run(Coloured(), covered);
			Bitmap shown = coveredChart.Paint(200, 200);
			int start = coveredChart.ChartControl.GetXByBarIdx(coveredChart.BarsArray[0], 7), end = coveredChart.ChartControl.GetXByBarIdx(coveredChart.BarsArray[0], 15);
			int level = coveredChart.ChartControl.GetYByValue(naked, 20);
			// A covered line stops at the covering bar, less three pixels at each end.
			Assert.True(Enumerable.Range(start + 3, end - start - 6).All(i => red(shown, level, i)));
			Assert.False(red(shown, level, end + 2));
			// A covered level loses its price at the right edge.
			Assert.Single(Host.FindText(shown, "20.00", font, Color.Blue));

			AcmeFractals hidden = Coloured();
			hidden.ShowCoveredFractals = false;
			Assert.False(red(Run(hidden, covered).Paint(200, 200), level, start + 10));
		}
	}
}
