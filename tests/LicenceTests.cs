using System;
using System.Drawing;
using System.Linq;
using HostStandIn;
using NinjaTrader.Indicator;
using Xunit;

namespace AcmeIndicators.Tests
{
	public class LicenceTests
	{
		static readonly DateTime Open = Host.Day.AddHours(9).AddMinutes(31);
		static readonly double[] Swings = { 100, 101, 102, 103, 102, 101, 100, 101, 102, 103, 104, 103 };

		[Fact]
		public void ZigZagComputesAndPaintsNothingWithoutALicence()
		{
			AcmeZigZag zigZag = new AcmeZigZag();
			ReplayChart chart = Host.Start(zigZag, Host.Closes(Open, Swings), DateTime.MaxValue, licensed: false);
			Bitmap bitmap = chart.Paint(200, 100);

			Assert.Equal(0, Host.Get<long>(zigZag, "refID"));
			Assert.DoesNotContain(Enumerable.Range(0, Swings.Length), i => zigZag.Value.IsValidPlot(i));
			Assert.Equal(200 * 100, Host.Count(bitmap, Color.White, 0));
			Assert.Contains("No licence", zigZag.Summary);
			Host.NoErrors(chart);
		}

		[Fact]
		public void ZigZagHoldsTheSwingsInValue()
		{
			AcmeZigZag zigZag = new AcmeZigZag();
			ReplayChart chart = Host.Start(zigZag, Host.Closes(Open, Swings), DateTime.MaxValue);

			var swings = Enumerable.Range(0, Swings.Length).Where(i => zigZag.Value.IsValidPlot(i))
				.Select(i => Tuple.Create(i, zigZag.Value.Get(i)));
			Assert.Equal(new[] { Tuple.Create(3, 103.0), Tuple.Create(6, 100.0), Tuple.Create(10, 104.0) }, swings);
			Host.NoErrors(chart);
		}
	}
}
