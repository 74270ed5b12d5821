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
	public class MagicTape2Tests
	{
		static readonly DateTime Live = Host.Live;

		static ReplayChart Run(AcmeMagicTape2 tape, params Tuple<MarketDataType, double, long>[] events)
		{
			// One history bar, then the tape live from a second later.
			ReplayChart chart = Host.Start(tape, Host.Bar(Live, 100, 100.25, 99.75, 100).Concat(Host.Tape(events)), Live.AddSeconds(1));
			Host.NoErrors(chart);
			return chart;
		}

		static Tuple<MarketDataType, double, long> Last(double price, long volume = 10)
		{
			return Host.Last(price, volume);
		}

		static string Print(object tick)
		{
			return Host.Get<double>(tick, "Price") + " " + Host.Get<long>(tick, "Volume");
		}

		static List<string> List(AcmeMagicTape2 tape, string list)
		{
			return Host.Get<IList>(tape, list).Cast<object>().Select(Print).ToList();
		}

		[Fact]
		public void ListsTheLiveSessionPrintsNewestFirstBySide()
		{
			AcmeMagicTape2 tape = new AcmeMagicTape2 { MaxRows = 2, MinimumSize = 5 };
			Run(tape, Last(100), Last(100.25), Last(100.5, 3), Last(100.75), Last(101), Last(100.75), Last(100.5, 3));

			// The first print at 100 has no earlier price, so it takes no side; the 3-lot prints
			// are below MinimumSize; the buy list holds three with MaxRows 2.
			Assert.Equal(new[] { "101 10", "100.75 10", "100.25 10" }, List(tape, "buyTicks"));
			Assert.Equal(new[] { "100.75 10" }, List(tape, "sellTicks"));
			// The latest print stays current even below MinimumSize.
			Assert.Equal("100.5 3", Print(Host.Get<object>(tape, "currentTick")));
		}

		[Fact]
		public void TakesTheSideFromTheBidAndAskAndIgnoresPrintsOutsideTheSession()
		{
			AcmeMagicTape2 tape = new AcmeMagicTape2 { TapeMode = AMT2TapeMode.BidAsk };
			ReplayChart chart = Run(tape, Host.Quote(MarketDataType.Bid, 99.75), Host.Quote(MarketDataType.Ask, 100.25),
				Last(100.25), Last(100), Last(99.75), Last(100));
			// At the ask is a buy and at the bid a sell; 100, in between, keeps the side before
			// it.
			Assert.Equal(new[] { "100 10", "100.25 10" }, List(tape, "buyTicks"));
			Assert.Equal(new[] { "100 10", "99.75 10" }, List(tape, "sellTicks"));

			AcmeMagicTape2 evening = new AcmeMagicTape2();
			Host.Start(evening, Host.Bar(Live, 100, 100.25, 99.75, 100).Concat(new[] { Host.Print(Host.Day.AddHours(17), 101) }), Live.AddSeconds(1));
			// A print at 17:00 is outside the session and never becomes current.
			Assert.Null(Host.Get<object>(evening, "currentTick"));
		}

		static Font TapeFont(ReplayChart chart)
		{
			return new Font("Segoe UI Symbol", 10, chart.ChartControl.Font.Style, GraphicsUnit.Pixel);
		}

		[Fact]
		public void PaintsTheCurrentPrintBuysAboveSellsBelowTheScaleAndTheImbalance()
		{
			// Buys of 150 and 125 against a sell of 100; the current print counts twice: 400 to 100.
			AcmeMagicTape2 tape = new AcmeMagicTape2 { BlockSize = 120, MegaBlockSize = 140, MegablockColor = Color.Blue };
			ReplayChart chart = Run(tape, Last(100.25, 150), Last(100, 100), Last(100.25, 125));
			Bitmap bitmap = chart.Paint(300, 300);

			Font font = TapeFont(chart);
			List<Point> current = Host.FindText(bitmap, "■ 125  100.25", font, Color.Lime);
			Assert.Equal(2, current.Count);
			Assert.Contains(current, p => p.Y > 135 && p.Y < 150);
			// 150 is at or above MegaBlockSize 140, so it is blue, above the current row.
			Assert.True(Host.FindText(bitmap, "■ 150  100.25", font, Color.Blue).Single().Y < current.Min(p => p.Y));
			Assert.True(Host.FindText(bitmap, "100  100.00", font, Color.Red).Single().Y > 150);
			// (400 - 100) / 400 = 75%.
			Assert.InRange(Host.FindText(bitmap, "75%", font, Color.Lime).Single().Y, 135, 150);
			Color top = bitmap.GetPixel(8, 5), bottom = bitmap.GetPixel(8, 265);
			// The scale runs from green at the top to red at the bottom.
			Assert.True(top.G > top.R + 100 && bottom.R > bottom.G + 100);

			ReplayChart hidden = Run(new AcmeMagicTape2 { ShowImbalance = false }, Last(100.25, 150), Last(100, 100), Last(100.25, 125));
			Assert.Empty(Host.FindText(hidden.Paint(300, 300), "75%", font, Color.Lime));
			// The marker stays on the text in the middle: in the text's color, it hides none of it.
			ReplayChart even = Run(new AcmeMagicTape2 { ImbalanceMarkerColor = Color.Black }, Last(100.25, 100), Last(100, 50));
			// 100 bought against 50 sold, counted twice, is even: 0%.
			Assert.Single(Host.FindText(even.Paint(300, 300), "0%", font, Color.Black));
		}
	}
}
