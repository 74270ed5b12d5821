/*
 * Tests for AcmeMagicTape, the time-and-sales tape. Each test replays a one-bar history followed
 * by live prints through Host.Start. It then reads the indicator's private trade queue by
 * reflection, or checks the sounds played or the painted bitmap. The class shares the "Sound
 * files" collection with TimeSliceTests, so xUnit does not run the two in parallel.
 */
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
	public class MagicTapeTests
	{
		static readonly DateTime Live = Host.Live;
		/// <summary>
		/// One bar at Live with open 100, high 100.25, low 99.75 and close 100, in the same order
		/// Host.Bar takes everywhere here.
		/// </summary>
		static readonly IEnumerable<MarketDataEventArgs> History = Host.Bar(Live, 100, 100.25, 99.75, 100);

		static ReplayChart Run(AcmeMagicTape tape, IEnumerable<MarketDataEventArgs> live)
		{
			// The cut-off of Live plus one second keeps the history bar historical, so only the
			// live prints reach the tape.
			ReplayChart chart = Host.Start(tape, History.Concat(live), Live.AddSeconds(1));
			Host.NoErrors(chart);
			return chart;
		}

		/// <summary>
		/// The tape, oldest first, as "price volume direction".
		/// </summary>
		static List<string> Tape(AcmeMagicTape tape)
		{
			// Reads the private Queue named "trades" and each entry's Price, Volume and Direction
			// by name. The price goes through double.ToString, so 100 shows as "100" and not
			// "100.00".
			return Host.Get<Queue>(tape, "trades").Cast<object>()
				.Select(t => Host.Get<double>(t, "Price") + " " + Host.Get<long>(t, "Volume") + " " + Host.Get<object>(t, "Direction")).ToList();
		}

		[Fact]
		public void KeepsTheNewestLivePrintsByTickDirection()
		{
			AcmeMagicTape tape = new AcmeMagicTape { MaxRows = 3 };
			Run(tape, Host.Tape(Host.Last(100), Host.Last(100.25), Host.Last(100.25), Host.Last(100), Host.Last(99.75)));

			// Trace: 100, then 100.25 up, then 100.25 unchanged (keeps Up), then 100 down, then
			// 99.75 down. MaxRows 3 drops the two oldest rows.
			Assert.Equal(new[] { "100.25 1 Up", "100 1 Down", "99.75 1 Down" }, Tape(tape));

			// A print that the size filter drops leaves a full tape as it is.
			AcmeMagicTape full = new AcmeMagicTape { MaxRows = 2, MinimumSize = 5 };
			Run(full, Host.Tape(Host.Last(100, 5), Host.Last(100.25, 5), Host.Last(100.5, 1)));
			Assert.Equal(new[] { "100 5 Up", "100.25 5 Up" }, Tape(full));
		}

		[Fact]
		public void TakesTheSideFromTheBidAndAskAndKeepsItInBetween()
		{
			AcmeMagicTape tape = new AcmeMagicTape { TapeMode = AMTMode.BidAsk };
			Run(tape, Host.Tape(Host.Quote(MarketDataType.Bid, 99.75), Host.Quote(MarketDataType.Ask, 100.25),
				Host.Last(100.25), Host.Last(100), Host.Last(99.75), Host.Last(100)));

			// 100.25 at the ask is Up and 99.75 at the bid is Down. Each 100, between the quotes,
			// repeats the side of the print before it.
			Assert.Equal(new[] { "100.25 1 Up", "100 1 Up", "99.75 1 Down", "100 1 Down" }, Tape(tape));
		}

		[Fact]
		public void FiltersSmallPrintsInSessionAndEthPrintsByShowAllEth()
		{
			DateTime evening = Host.Day.AddHours(17);
			var prints = Host.Tape(Host.Last(100, 3), Host.Last(100.25, 7)).Concat(new[] { Host.Print(evening, 100.5, 1), Host.Print(evening.AddSeconds(1), 100.75, 6) }).ToList();

			AcmeMagicTape all = new AcmeMagicTape { MinimumSize = 5 };
			Run(all, prints);
			// By default the 3-lot in session is dropped, while the evening 1-lot outside the
			// session is kept.
			Assert.Equal(new[] { "100.25 7 Up", "100.5 1 Up", "100.75 6 Up" }, Tape(all));

			AcmeMagicTape session = new AcmeMagicTape { MinimumSize = 5, ShowAllETH = false };
			Run(session, prints);
			// With ShowAllETH off, the size filter also drops the evening 1-lot.
			Assert.Equal(new[] { "100.25 7 Up", "100.75 6 Up" }, Tape(session));
		}

		[Fact]
		public void PlaysTheBuyAndSellBlockSounds()
		{
			var blocks = Host.Tape(Host.Last(100, 60), Host.Last(99.75, 60));
			using (Host.Sound buy = new Host.Sound("TapeBuyBlock.wav"))
			using (Host.Sound sell = new Host.Sound("TapeSellBlock.wav"))
			{
				// Both prints are 60 lots, over BlockSize 50: the up-print plays the buy sound and
				// the down-print plays the sell sound.
				Run(new AcmeMagicTape { BlockSize = 50, BuyBlockSound = "TapeBuyBlock.wav", SellBlockSound = "TapeSellBlock.wav" }, blocks);
				Assert.True(buy.Played);
				Assert.True(sell.Played);
			}
			using (Host.Sound none = new Host.Sound("None"))
			{
				Run(new AcmeMagicTape { BlockSize = 50, BuyBlockSound = "None", SellBlockSound = "None" }, blocks);
				// A sound name of "None" plays nothing.
				Assert.False(none.Played);
			}
		}

		[Fact]
		public void PaintsTheNewestRowOnTopWithItsColourAndBlockMarker()
		{
			AcmeMagicTape tape = new AcmeMagicTape { BlockSize = 50, MegaBlockSize = 100 };
			ReplayChart chart = Run(tape, Host.Tape(Host.Last(100, 2), Host.Last(99.75, 60), Host.Last(100, 150)));
			Bitmap bitmap = chart.Paint(400, 200);

			Font font = new Font(chart.ChartControl.Font.Name, 7f, FontStyle.Regular);
			Func<string, Color, Point> find = (text, color) => Host.FindText(bitmap, text, font, color).Single();
			Point up = find("100.00", Color.Lime), down = find("99.75", Color.Red), mega = find("100.00", Color.DodgerBlue);
			// Newest on top: the 150-lot takes the mega-block blue instead of its up colour, above
			// the red 60-lot and the lime 2-lot.
			Assert.True(mega.Y < down.Y && down.Y < up.Y);
			// The time text takes its row's colour, so only the 2-lot's time is lime.
			Assert.Single(Host.FindText(bitmap, Live.AddSeconds(1).ToString("h:mm:sstt"), font, Color.Lime));
			Assert.Single(Host.FindText(bitmap, "60  ■", font, Color.Red));
			Assert.Single(Host.FindText(bitmap, "150  ■", font, Color.DodgerBlue));
			Point header = find("Qty", Color.White);
			// The header is white and above the rows; by default the tape sits in the rightmost
			// 160 pixels.
			Assert.True(header.Y < mega.Y && header.X > 400 - 160);

			Bitmap empty = Run(new AcmeMagicTape { AttachTo = AMTAttachment.Left }, new MarketDataEventArgs[0]).Paint(400, 200);
			// With no live prints, the panel shows the historical notice, here on the left side.
			Assert.True(Host.FindText(empty, "T & S Off (Historical)", font, Color.White).Single().X < 160);

			// A first print between the bid and the ask has no side yet: it takes the label colour.
			ReplayChart between = Run(new AcmeMagicTape { TapeMode = AMTMode.BidAsk },
				Host.Tape(Host.Quote(MarketDataType.Bid, 99.75), Host.Quote(MarketDataType.Ask, 100.25), Host.Last(100)));
			Assert.Single(Host.FindText(between.Paint(400, 200), "100.00", font, Color.White));
			Host.NoErrors(between);
		}
	}
}
