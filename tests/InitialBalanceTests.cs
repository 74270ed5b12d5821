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
	public class InitialBalanceTests
	{
		static readonly Period FiveMinutes = new Period(PeriodType.Minute, 5);
		/// <summary>
		/// The ETH session runs from 18:00 to 17:00 the next day.
		/// </summary>
		static readonly Session Eth = new Session("ETH", new TimeSpan(18, 0, 0), new TimeSpan(17, 0, 0));
		static readonly DateTime Day2 = Host.Day.AddDays(1);

		/// <summary>
		/// One-minute bars from 9:31 for the given minutes.
		/// </summary>
		static IEnumerable<MarketDataEventArgs> Session(DateTime day, int minutes, Func<int, double> close)
		{
			// Nine and a half hours give 9:30, so the first bar closes at 9:31.
			return Host.Closes(day.AddHours(9.5).AddMinutes(1), Enumerable.Range(0, minutes).Select(close).ToArray());
		}

		/// <summary>
		/// 99 to 101, with 104 and 96 inside the first hour, and 110 later in the session.
		/// </summary>
		static double FirstDay(int minute)
		{
			// Minutes 14 and 44 close at 9:45 and 10:15, inside the first hour; minute 199 closes
			// at 12:50.
			return minute == 14 ? 104 : minute == 44 ? 96 : minute == 199 ? 110 : 99 + minute % 3;
		}

		static List<object> Ranges(AcmeInitialBalance ib)
		{
			return Host.Get<IList>(ib, "aibs").Cast<object>().ToList();
		}

		static double[] Levels(object aib)
		{
			return new[] { "High", "Low", "HighEx1", "LowEx1", "HighEx2", "LowEx2", "HighEx3", "LowEx3", "HighEx4", "LowEx4" }
				.Select(level => Host.Get<double>(aib, level)).ToArray();
		}

		static Tuple<DateTime, DateTime, bool> Span(object aib)
		{
			return Tuple.Create(Host.Get<DateTime>(aib, "StartTime"), Host.Get<DateTime>(aib, "EndTime"), Host.Get<bool>(aib, "IsRTH"));
		}

		static ReplayChart Run(AcmeInitialBalance ib, IEnumerable<MarketDataEventArgs> data, DateTime liveFrom, Session chartSession = null)
		{
			ReplayChart chart = Host.Start(ib, data, liveFrom, FiveMinutes, chartSession);
			Host.NoErrors(chart);
			return chart;
		}

		[Fact]
		public void BuildsTheRangeOfTheFirstHourAndItsExtensionsFromHistory()
		{
			AcmeInitialBalance ib = new AcmeInitialBalance();
			Run(ib, Session(Host.Day, 390, FirstDay), DateTime.MaxValue);

			object range = Ranges(ib).Single();
			// Range 8; the extensions lie at 0.5, 1, 1.5 and 2 times it: 108/92, 112/88, 116/84
			// and 120/80.
			Assert.Equal(new double[] { 104, 96, 108, 92, 112, 88, 116, 84, 120, 80 }, Levels(range));
			Assert.True(Host.Get<bool>(range, "IsSet"));
			// The session high takes the 110 from after the first hour.
			Assert.Equal(110, Host.Get<double>(range, "SessionHigh"));
		}

		[Fact]
		public void AddsEachLivePrintAndSetsNoLevelForAZeroRangeOrMultiplier()
		{
			AcmeInitialBalance ib = new AcmeInitialBalance { IBEx2Multiplier = 0 };
			DateTime live = Host.Day.AddHours(9).AddMinutes(40);
			var prints = new[] { Host.Print(live.AddMinutes(10), 107), Host.Print(live.AddMinutes(30), 93), Host.Print(live.AddMinutes(65), 120) };
			Run(ib, Session(Host.Day, 10, i => 100).Concat(prints), live);

			// Range 14 (107 to 93): x1 is ±7, x2 is 0 by its zero multiplier, x3 ±21 and x4 ±28;
			// the 120 at 10:45 is past the first hour.
			Assert.Equal(new double[] { 107, 93, 114, 86, 0, 0, 128, 72, 135, 65 }, Levels(Ranges(ib).Single()));

			AcmeInitialBalance flat = new AcmeInitialBalance();
			Run(flat, Session(Host.Day, 90, i => 100), DateTime.MaxValue);
			// A range of zero sets every extension to 0.
			Assert.Equal(new double[] { 100, 100, 0, 0, 0, 0, 0, 0, 0, 0 }, Levels(Ranges(flat).Single()));
		}

		[Fact]
		public void CombinesOneRangeASessionOrSplitsEthAndRth()
		{
			Func<int, double> price = i => 100 + i % 3;
			AcmeInitialBalance combined = new AcmeInitialBalance();
			Run(combined, Session(Host.Day, 60, price).Concat(Session(Day2, 60, price)), DateTime.MaxValue);
			// Without an ETH chart session, each day gets one RTH range from 9:30 to 16:00.
			Assert.Equal(new[] { Host.Day, Day2 }.Select(d => Tuple.Create(d.AddHours(9.5), d.AddHours(16), true)), Ranges(combined).Select(Span));

			// The ETH chart session holds the evening before and the regular session. The evening's
			// first hour ends at 19:00, before the bar that trades 95.
			var evening = Host.Closes(Host.Day.AddHours(18).AddMinutes(1), Enumerable.Range(0, 61).Select(i => i < 60 ? 90.0 + i % 3 : 95).ToArray());
			var nextMorning = Session(Day2, 60, price);
			AcmeInitialBalance together = new AcmeInitialBalance { CombineSessionProfiles = true };
			Run(together, evening.Concat(nextMorning), DateTime.MaxValue, Eth);
			// Combined, one range spans the whole ETH session and counts as RTH.
			Assert.Equal(Tuple.Create(Host.Day.AddHours(18), Day2.AddHours(17), true), Span(Ranges(together).Single()));

			AcmeInitialBalance split = new AcmeInitialBalance();
			Run(split, evening.Concat(nextMorning), DateTime.MaxValue, Eth);
			// Split, the evening runs until 9:30, and the RTH range takes over from there.
			Assert.Equal(new[] { Tuple.Create(Host.Day.AddHours(18), Day2.AddHours(9.5), false), Tuple.Create(Day2.AddHours(9.5), Day2.AddHours(16), true) },
				Ranges(split).Select(Span));
			// The evening's 90 to 92, without the 95 of 19:01; the morning's 100 to 102.
			Assert.Equal(new double[] { 92, 90 }, Levels(Ranges(split)[0]).Take(2));
			Assert.Equal(new double[] { 102, 100 }, Levels(Ranges(split)[1]).Take(2));
		}

		static Font LabelFont()
		{
			return new Font("Segoe UI Symbol", 8, FontStyle.Regular, GraphicsUnit.Pixel);
		}

		static List<Point> Labels(Bitmap bitmap, string text, Color color)
		{
			return Host.FindText(bitmap, text, LabelFont(), color);
		}

		[Fact]
		public void PaintsTheLinesTheLabelsOnTheirSideAndTheTradedExtensions()
		{
			var data = Session(Host.Day, 390, FirstDay).Concat(Session(Day2, 60, i => 129 + i % 3));
			AcmeInitialBalance left = new AcmeInitialBalance { ShowPriceLabels = true, IBEx1Color = Color.Blue, IBEx2Color = Color.Green, IBEx3Color = Color.Black };
			ReplayChart chart = Run(left, data, DateTime.MaxValue);
			Bitmap bitmap = chart.Paint(900, 400);

			int start = chart.ChartControl.GetXByBarIdx(chart.BarsArray[0], 0), end = chart.ChartControl.GetXByTime(Host.Day.AddHours(16));
			Func<double, int> y = price => chart.ChartControl.GetYByValue(left, price);
			Point high = Labels(bitmap, "104.00 IBH ❱ ", Color.OrangeRed).Single();
			// Labels point right and sit up to 60 pixels left of the first bar.
			Assert.InRange(high.X, start - 60, start);
			Assert.InRange(high.Y, y(104) - 8, y(104));
			Assert.InRange(Labels(bitmap, "96.00 IBL ❱ ", Color.OrangeRed).Single().Y, y(96) - 8, y(96));
			// The line runs from the first bar to 16:00 on row y(104) or the one above.
			Assert.True(Enumerable.Range(start, end - start).All(x => new[] { y(104) - 1, y(104) }.Any(r => bitmap.GetPixel(x, r).G < 150)));
			// The session traded above x1 only, which shows x1 and x2 above and nothing below.
			Assert.InRange(Labels(bitmap, "108.00 x1 ❱ ", Color.Blue).Single().Y, y(108) - 8, y(108));
			Assert.InRange(Labels(bitmap, "112.00 x2 ❱ ", Color.Green).Single().Y, y(112) - 8, y(112));
			Assert.Empty(Labels(bitmap, "116.00 x3 ❱ ", Color.Black));
			Assert.Empty(Labels(bitmap, "92.00 x1 ❱ ", Color.Blue));

			AcmeInitialBalance right = new AcmeInitialBalance { MarkerDirection = AIBDirection.Right };
			ReplayChart rightChart = Run(right, data, DateTime.MaxValue);
			Point rightHigh = Labels(rightChart.Paint(900, 400), " ❰ IBH ", Color.OrangeRed).Single();
			// Pointing left, the label sits just right of where the session closes at 16:00.
			Assert.InRange(rightHigh.X, end, end + 20);
		}

		[Fact]
		public void HidesWhatItsSwitchesName()
		{
			var data = Session(Host.Day, 390, FirstDay).Concat(Session(Day2, 60, i => 129 + i % 3));
			// Either switch alone hides the extensions.
			foreach (AcmeInitialBalance hidden in new[] { new AcmeInitialBalance { ShowExtensions = false }, new AcmeInitialBalance { ShowExtensionsInRTH = false } })
			{
				hidden.IBEx1Color = Color.Blue;
				Assert.Empty(Labels(Run(hidden, data, DateTime.MaxValue).Paint(900, 400), " x1 ❱ ", Color.Blue));
			}

			// The evening trades above its first hour's 90 to 92; the morning stays inside its own.
			var split = Host.Closes(Host.Day.AddHours(18).AddMinutes(1), Enumerable.Range(0, 90).Select(i => i <= 60 ? 90.0 + i % 3 : 95).ToArray())
				.Concat(Session(Day2, 60, i => 100 + i % 3));
			Func<AcmeInitialBalance, Bitmap> paint = ib => Run(ib, split, DateTime.MaxValue, Eth).Paint(600, 400);
			// One IBH label for the evening range and one for the morning's.
			Assert.Equal(2, Labels(paint(new AcmeInitialBalance()), " IBH ❱ ", Color.OrangeRed).Count);
			Assert.Single(Labels(paint(new AcmeInitialBalance { ShowInETH = false }), " IBH ❱ ", Color.OrangeRed));
			// The ETH range shows its extensions only when asked.
			Assert.Empty(Labels(paint(new AcmeInitialBalance { IBEx1Color = Color.Blue }), " x1 ❱ ", Color.Blue));
			// With RTH extensions off, the one x1 label is the evening's.
			Assert.Single(Labels(paint(new AcmeInitialBalance { IBEx1Color = Color.Blue, ShowExtensionsInETH = true, ShowExtensionsInRTH = false }), " x1 ❱ ", Color.Blue));
		}
	}
}
